/*
 * Static helpers run as steps of an install or configure task for an application installed as
 * Server, Standalone or Client. Most steps report problems by adding an issue to
 * GlobalState.Instance.Results.Issues and returning false instead of throwing. RemoveBlock later
 * reads that shared list and removes the registry configuration only when no issue has Error
 * severity. ConfigureDataFoldersAndShares drives the data-folder path: it reads any existing data
 * share, removes or flags old shares through RemoveShares, resolves and prepares the folder by ref
 * in ConfigureFileSystem, and then shares it. WriteConfigFile builds Bureau.exe.config from a
 * template, and GetDatabaseServerInstanceFromBureauExeConfig and ServerMachineName read the
 * database instance back from such a file.
 */
using System;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities;
using ROOT.CIMV2;
using System.Windows.Forms;
using System.Collections.Generic;
using TeldaLin.Assist.Client.Utilities.Misc;
using TeldaLin.Assist.Client.Utilities.CommonIssues;
using System.Data;
using System.Configuration;

namespace TeldaLin.Assist.Addon.Bureau
{
    /// <summary>
    /// Holds no state of its own. Shared state lives in GlobalState.Instance, in registry values
    /// reached through RegistryHelper, and on disk, so a later step sees what an earlier one wrote,
    /// such as BaseDataPath or the collected issues.
    /// </summary>
    public static class CommonTaskFunctions
    {
        public const string OutlookAddinFileName = "BureauOutlookAddin.dll";
        public const string OutlookAddinProgId = "BureauOutlookAddin.Connect";
        /// <summary>
        /// Fixed 64-bit framework folder, kept with its trailing backslash so the warning text
        /// below can put the file name straight after it.
        /// </summary>
        private const string RegAsm64Folder = @"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\";
        /// <summary>
        /// Returns true only when RegAsm.exe exists in RegAsm64Folder. A missing file and any
        /// exception from the check are both logged as warnings and give false, which the log text
        /// treats as skipping 64-bit COM registration or unregistration.
        /// </summary>
        public static bool Is64BitRegAsmAvailable()
        {
            try
            {
                if (File.Exists(Path.Combine(RegAsm64Folder, "RegAsm.exe")))
                {
                    return true;
                }
                Logger.LogWarning("Is64BitRegAsmAvailable: {0}RegAsm.exe does not exist, 64-bit COM registration or unregistration is skipped.", RegAsm64Folder);
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Is64BitRegAsmAvailable: Exception, 64-bit COM registration or unregistration is skipped.\n{0}", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns false only when /allerrors is on the command line. In that case it adds one
        /// issue, each with code 0, for every IssueType value and every CommonIssueType value, so
        /// each issue can be shown at once, and then stops the task. Otherwise it returns true even
        /// when the registry calls throw, because those exceptions are logged as non-fatal.
        /// </summary>
        public static Boolean InitTask()
        {
            try
            {
                // Environment.CommandLine is the whole command line as one string, so Contains
                // also matches the text when it sits inside another argument.
                if (Environment.CommandLine.Contains("/allerrors"))
                {
                    // Simulate all errors:
                    foreach (IssueType issueType in Enum.GetValues(typeof(IssueType)))
                    {
                        // IssueFactory.CreateIssue is called for every enum value, so adding a
                        // value to IssueType adds it to this simulation with no other change.
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(issueType, 0));
                    }

                    foreach (CommonIssueType issueType in Enum.GetValues(typeof(CommonIssueType)))
                    {
                        GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(issueType, 0));
                    }

                    // Abort:
                    Logger.LogInfo("InitTask: Action aborted due to parameter '/allerrors'");
                    return false;
                }

                // The ConfigurationInProgress value is removed before anything else is logged or
                // done in a normal run.
                RegistryHelper.DeleteBureauValue(@"ConfigurationInProgress");
                Logger.LogInfo("InitTask: Installed type: {0}, UseCheckOuts: {1}", RegistryHelper.GetInstalledType(), RegistryHelper.GetUseCheckOuts());
            }
            catch (Exception e)
            {
                Logger.LogWarning("InitTask: Non-fatal exception:\n{0}", e.ToString());
            }
            return true;
        }

        /// <summary>
        /// A single non-null issue with Error severity leaves the configuration in place and
        /// returns false, while warnings don't block. With no errors,
        /// RegistryHelper.RemoveConfiguration decides the outcome: success returns true, and
        /// failure adds UnexplainedError 1 and returns false.
        /// </summary>
        public static Boolean RemoveBlock()
        {
            bool readyForFullInstall = true;
            foreach (IDiscoveredIssue issue in GlobalState.Instance.Results.Issues)
            {
                // Null entries in the issue list are skipped rather than dereferenced. The loop
                // stops at the first error because one is enough to block.
                if (issue != null && issue.Severity == IssueSeverity.Error)
                {
                    readyForFullInstall = false;
                    break;
                }
            }

            if (readyForFullInstall)
            {
                if (!RegistryHelper.RemoveConfiguration())
                {
                    GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 1));
                }
                else
                {
                    Logger.Log("Configuration was successfully completed and Bureau has been unblocked.");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Temporary stop gap for 5 years until all customers have installed version 6.3.0. Around 2025.
        /// 
        /// The MSI log file is not placed in %SystemDrive%\ProgramData\BRANELIA as usual. This is due to the server
        /// setup using <see cref="PathHelper.InstallationLog"/> for the progress bar file instead. Both installations
        /// cant access the same file.
        /// 
        /// What happens is that this fix will archive the MSI log file in the client's <see cref="PathHelper.InstallationLog"/> 
        /// folder after the installation is complete.
        /// </summary>
        public static void ArchiveMSILog()
        {
            // The whole method swallows exceptions and only logs them at info level, so a failure
            // here never adds an issue or stops the task.
            try
            {
                // Upgrades and runs with /launchedbyclient anywhere on the command line leave
                // early. Nothing is archived in those runs, and the MsiLogFileLocation registry
                // value is left in place.
                if (GlobalState.Instance.LoadingMode == LoadingModes.Upgrade || Environment.CommandLine.Contains("/launchedbyclient"))
                {
                    return;
                }

                string logFile = RegistryHelper.GetLocalMachineSoftwareRegistryString(@"RenvaFen\Galbemex Bureau", "MsiLogFileLocation");
                // If the registry lookup gives null, ExpandEnvironmentVariables throws
                // ArgumentNullException, which the outer catch logs.
                logFile = Environment.ExpandEnvironmentVariables(logFile);

                // ..\Installation\Logs\Galbemex Byråstöd.log
                if (File.Exists(logFile))
                {
                    // The file is archived first and only then renamed, so the archive step reads
                    // it at its original path.
                    MiscUtilities.ArchiveLogFile(logFile, PathHelper.LogArchive, GUI.ProductName + " MsiLog");

                    // Replace old with new. Archive takes care of *.log_archive_last.log
                    string newMsiLog = $"{logFile.Substring(0, logFile.Length - 4)}_last.log";
                    // The new name drops the last four characters, which are assumed to be ".log":
                    // "C:\Logs\Setup.log" becomes "C:\Logs\Setup_last.log". An older _last file is
                    // deleted first because File.Move throws when the destination already exists.
                    FileSystemUtility.DeleteFile(newMsiLog);
                    File.Move(logFile, newMsiLog);
                }

                // The registry value is removed whether or not the file was found, so a later run
                // has no recorded location left to archive.
                RegistryHelper.DeleteBureauValue("MsiLogFileLocation");

                // We know where the file first was placed. This due to our patch for the logging feature.
                string oldFile = Path.Combine(Path.GetTempPath(), "Byråstöd.log");
                // The two paths are compared without regard to case, so the same file is not
                // handled twice. If the registry already pointed at the temp file, the block above
                // has moved it.
                if (!oldFile.Equals(logFile, StringComparison.OrdinalIgnoreCase) && File.Exists(oldFile))
                {
                    MiscUtilities.ArchiveLogFile(oldFile, PathHelper.LogArchive, GUI.ProductName + " MsiLog");

                    // Replace old with new. Archive takes care of *.log_archive_last.log
                    string newOldFile = $"{oldFile.Substring(0, oldFile.Length - 4)}_last.log";
                    // Same rename scheme as above: the ".log" ending is cut off, "_last.log" is
                    // appended, and any older copy is replaced.
                    FileSystemUtility.DeleteFile(newOldFile);
                    File.Move(oldFile, newOldFile);
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("ArchiveMSILog: Unexpected exception (this is not a severe error). Exception: {0}", ex);
            }
        }

        public static Boolean IsApplicationRunning()
        {
            return false;
        }

        /// <summary>
        /// Only Server and Standalone do any work here. For those types, a country code other than
        /// 46 logs an error, adds UnspecifiedWarning 1 and returns false. The folder comes from the
        /// caller's shareDataFolder if it is non-empty, else the registry BaseDataPath if that is
        /// non-empty, else a fixed folder under CommonApplicationData. On success shareDataFolder
        /// is overwritten with the chosen path, so the caller later shares exactly that folder.
        /// </summary>
        public static Boolean ConfigureFileSystem(InstalledType installedType, int installedCountry, ref String shareDataFolder)
        {
            Boolean result = false;

            switch (installedType)
            {
                case InstalledType.Server:
                case InstalledType.Standalone:
                    // Create data-folder if it doesn't exist
                    if (installedCountry != 46)
                    {
                        Logger.LogError("Unhandled country code {0} when creating data folders.", installedCountry);
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnspecifiedWarning, 1));
                        break;
                    }

                    // Plain string concatenation: the special folder path has no trailing
                    // backslash, so the fixed part brings its own leading one.
                    string defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\SPCS\Galbemex Klient";
                    string existingPath = RegistryHelper.BaseDataPath;
                    string pathToUse;
                    if (string.IsNullOrEmpty(shareDataFolder))
                    {
                        pathToUse = !string.IsNullOrEmpty(existingPath) ? existingPath : defaultFolder;
                    }
                    else
                    {
                        pathToUse = shareDataFolder;
                    }

                    // The path is saved to the registry before creation is attempted, so
                    // BaseDataPath holds the chosen path even if creating the folder fails below.
                    RegistryHelper.BaseDataPath = pathToUse;

                    // Create data-folder if it doesn't exist
                    try
                    {
                        if (!Directory.Exists(pathToUse))
                        {
                            // CreateDirectory also creates any missing parent folders, and a
                            // failure here is turned into FileSystemError 1.
                            Directory.CreateDirectory(pathToUse);
                            Logger.Log("The application data folder {0} did not exist and had to be created.", pathToUse);
                        }
                        else
                        {
                            Logger.LogDebug("The application data folder {0} exists.", pathToUse);
                        }

                        // Set only once the folder is known to exist, whether it was already there
                        // or just created. The permission step below depends on it.
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Exception creating application data folder {0}.\n{1}", pathToUse, ex.ToString());
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.FileSystemError, 1));
                    }

                    // Always make sure that users are allowed to modify databases etc.
                    if (result)
                    {
                        try
                        {
                            // shareDataFolder still holds the caller's value here. Full control
                            // for everyone is therefore granted only to a folder picked by this
                            // method, while a folder that came from an existing share keeps its
                            // current permissions.
                            if (string.IsNullOrEmpty(shareDataFolder))
                            {
                                Logger.Log("ConfigureFileSystem: Giving full access to Client data folder");
                                FileSystemUtility.GiveFullControl(pathToUse, WindowsUserUtility.Everyone);
                            }
                            else
                            {
                                Logger.Log("ConfigureFileSystem: Maintain existing access rights on client data folder.");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("Exception while setting folder permissions on {0}.\n{1}.", pathToUse, e.ToString());
                            // A permission failure cancels the earlier success, so shareDataFolder
                            // is left unchanged and the method returns false with FileSystemError
                            // 2.
                            result = false;
                            GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.FileSystemError, 2));
                        }
                    }

                    if (result)
                    {
                        shareDataFolder = pathToUse;
                    }

                    break;
                // Any type other than Server and Standalone returns true at once and is counted as
                // success, without touching the registry or the disk.
                default:
                    return true;
            }

            return result;
        }

        /// <summary>
        /// Looks up the data share by its fixed name through FileSystemUtility.FindShare. When the
        /// share is found, its Path0 is returned and is also written to
        /// RegistryHelper.BaseDataPath. Null is returned when no share exists or when the lookup
        /// throws, and the exception is only logged as a warning.
        /// </summary>
        public static String FindExistingBureauDataShare()
        {
            string existingPath = null;
            try
            {
                Win32.Share existingShare;
                existingShare = FileSystemUtility.FindShare(GUI.BureauDataShareName);
                if (existingShare != null)
                {
                    existingPath = existingShare.Path0;
                    Logger.LogInfo("FindExistingBureauDataShare: Found existing share for '{0}'. Path: {1}", GUI.BureauDataShareName, existingPath);
                    RegistryHelper.BaseDataPath = existingPath; // Such that the user can have it changed on the ConfigurePage.
                }
                else
                {
                    Logger.LogInfo("FindExistingBureauDataShare: No existing share for '{0}' was found.", GUI.BureauDataShareName);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("FindExistingBureauDataShare: Unexpected exception: {0}", e.ToString());
            }

            return existingPath;
        }

        /// <summary>
        /// Client and Char return true with no work. For the other types the steps run in a fixed
        /// order: read the existing share path, remove or flag old shares, prepare the folder, and
        /// then, for Server only, create the client install share and the data share. A folder
        /// failure returns false at once. A share failure adds its own issue and sets result to
        /// false, but the remaining share is still attempted.
        /// </summary>
        public static Boolean ConfigureDataFoldersAndShares(InstalledType installedType, int installedCountry)
        {
            Boolean result = true;

            // Create folder:
            if (installedType == InstalledType.Client || installedType == InstalledType.Char)
            {
                Logger.LogInfo("ConfigureDataFoldersAndShares: No shares created (this is a client installation).");
                return true; // This is not an error.
            }
            // This must run before RemoveShares, because deleting the data share would lose its
            // path. A null result lets ConfigureFileSystem fall back to the registry path or the
            // default folder.
            string existingPath = FindExistingBureauDataShare();
            // Only the two out flags are used below. On an upgrade they report shares that were
            // kept, so those shares are not created again.
            RemoveShares(out bool isUpgradeAndClientInstallExists, out bool isUpgradeAndClientDataExists);
            // existingPath goes in as the preferred folder and comes back as the folder that was
            // actually chosen and prepared.
            if (!ConfigureFileSystem(installedType, installedCountry, ref existingPath))
            {
                Logger.LogError("ConfigureDataFoldersAndShares: Failed to create data folder and setting permissions.");
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.BaseDataShareNotCreatedError, 2));
                return false;
            }
            string clientPath = null;
            try
            {
                if (installedType == InstalledType.Server)
                {
                    // Create shares:
                    clientPath = PathHelper.ClientInstallPath;
                    // An empty or null client install path adds ClientShareNotCreatedWarning 5,
                    // but it does not stop the data share below from being attempted.
                    if (!string.IsNullOrEmpty(clientPath))
                    {
                        if (isUpgradeAndClientInstallExists)
                        {
                            Logger.LogInfo("ConfigureDataFoldersAndShares: This is an upgrade and a share for client setup already existed.");
                        }
                        else if (MiscUtilities.AddShareAndPermissions(GUI.ClientInstallShareName, GUI.ClientInstallShareDescription, clientPath, false))
                        {
                            Logger.LogInfo("ConfigureDataFoldersAndShares: Client setup was successfully shared.");
                        }
                        else
                        {
                            Logger.LogError("ConfigureDataFoldersAndShares: Client setup not shared due to unspecified error.");
                            GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ClientShareNotCreatedWarning, 4));
                            result = false;
                        }
                    }
                    else
                    {
                        Logger.LogError("ConfigureDataFoldersAndShares: Client setup not shared due to missing path.");
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ClientShareNotCreatedWarning, 5));
                        result = false;
                    }

                    // A data share kept during an upgrade is left as it is rather than created
                    // again with new permissions.
                    if (isUpgradeAndClientDataExists)
                    {
                        Logger.LogInfo("ConfigureDataFoldersAndShares: This is an upgrade and a share for bureau base data already existed.");
                    }
                    else if (MiscUtilities.AddShareAndPermissions(GUI.BureauDataShareName, GUI.BureauDataShareDescription, existingPath, true))
                    {
                        Logger.LogInfo("ConfigureDataFoldersAndShares: Bureau base data was successfully shared.");
                    }
                    else
                    {
                        Logger.LogError("ConfigureDataFoldersAndShares: Bureau base data not shared due to unspecified error.");
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.BaseDataShareNotCreatedError, 1));
                        result = false;
                    }
                }
                else
                {
                    Logger.LogInfo("ConfigureDataFoldersAndShares: No shares created (this is standalone installation).");
                }
            }
            catch (Exception e)
            {
                // Any exception from either share step ends up here as UnexplainedError 13.
                // clientPath still logs as null if the exception came before it was read.
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 13));
                Logger.LogError("ConfigureDataFoldersAndShares: Exception while sharing folder {0} or {1}.\n{2}", clientPath, existingPath, e.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes the client install share and the data share when they exist. During an install
        /// task flagged as an upgrade, existing shares are kept instead and reported through the
        /// out flags. Both flags start false, so they stay false outside an upgrade or when a share
        /// is missing. Returns true when no deletion failed, and a share that doesn't exist counts
        /// as success. Exceptions from FindShare are not caught here.
        /// </summary>
        public static bool RemoveShares(out bool isUpgradeAndClientInstallExists, out bool isUpgradeAndClientDataExists)
        {
            bool result1 = true;
            bool result2 = true;

            isUpgradeAndClientInstallExists = false;
            isUpgradeAndClientDataExists = false;
            bool isUpgrade = false;

            // Both conditions are needed: when the upgrade flag is set outside an install task,
            // the shares are still deleted.
            if (GlobalState.Instance.SelectedTaskType == TaskType.Install && GlobalState.Instance.IsUpgrade)
            {
                isUpgrade = true;
            }

            Win32.Share installShare = FileSystemUtility.FindShare(GUI.ClientInstallShareName);
            if (installShare != null)
            {
                if (isUpgrade)
                {
                    isUpgradeAndClientInstallExists = true;
                }
                else
                {
                    result1 = FileSystemUtility.DeleteShare(GUI.ClientInstallShareName);
                }
            }

            Win32.Share dataShare = FileSystemUtility.FindShare(GUI.BureauDataShareName);
            if (dataShare != null)
            {
                if (isUpgrade)
                {
                    isUpgradeAndClientDataExists = true;
                }
                else
                {
                    result2 = FileSystemUtility.DeleteShare(GUI.BureauDataShareName);
                }
            }

            // A failed deletion is only logged here. No issue is added, and the caller uses just
            // the out flags.
            if (!(result1 && result2))
            {
                Logger.LogError("RemoveShares: Failed to remove client install and/or client data shares.");
            }

            return result1 && result2;
        }

        /// <summary>
        /// Writes Bureau.exe.config into the task install path and, for Server, also into the
        /// client install path, both from one filled template. During an upgrade an existing file
        /// at either place is kept and only missing files are written. Server and Standalone point
        /// the database instance at this machine and add a CheckUnc key. Client reads the instance
        /// from Original\Server\Bureau.exe.config and adds a local database key when check-outs are
        /// used. Each failure adds an issue with its own code and returns false.
        /// </summary>
        public static bool WriteConfigFile(InstalledType installedType)
        {
            try
            {
                // Doubled quotes are the verbatim-string escape for one quote character. The
                // template has no literal braces, so string.Format below only sees its
                // placeholders.
                string configFileFormat = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<configuration>
    <configSections>
    </configSections>
    <appSettings>		
        <!--Used by Galbemex Bureau-->
        <add key=""MiriVia.DatabaseServerInstance"" value=""{0}""/>{1}{2}
        <add key=""MiriVia.AnnualReportServiceAddress"" value=""""/>
    </appSettings>
</configuration>";

                string installPath = GlobalState.Instance.SelectedTask.InstallPath;
                // Read before the install path check. As used below, null means the instance is
                // missing and an empty string means the default instance.
                String localInstanceName = MiscUtilities.GetInstanceName();
                if (string.IsNullOrEmpty(installPath))
                {
                    GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 6));
                    return false;
                }

                string filePathWritten = Path.Combine(installPath, "Bureau.exe.config");
                string serverDatabaseInstanceName = string.Empty;
                string localDatabaseInstanceName = string.Empty;
                string checkUncSection = string.Empty;
                string pathUsedInUpgrade = string.Empty;

                // Upgrade Server or client write to their own and check if Bureau.exe.config already exsists.
                bool installConfigOk = !File.Exists(filePathWritten) || !GlobalState.Instance.IsUpgrade;
                bool clientOk = false;

                if (installedType == InstalledType.Server)
                {
                    pathUsedInUpgrade = Path.Combine(PathHelper.ClientInstallPath, "Bureau.exe.config");
                    // Same rule for the copy in the client install path. For any type other than
                    // Server, clientOk stays false.
                    clientOk = !File.Exists(pathUsedInUpgrade) || !GlobalState.Instance.IsUpgrade;
                }

                // With both flags false there is nothing to write. For a non-Server upgrade this
                // happens whenever the file in the install path already exists.
                if (!installConfigOk && !clientOk)
                {
                    Logger.LogInfo("WriteConfigFile: This is an upgrade, and Bureau.exe.config already exists.");
                    return true;
                }

                // Bureau.exe.config is missing but we are ugrading or just the client already exists: write new one

                if (installedType == InstalledType.Server || installedType == InstalledType.Standalone)
                {
                    if (localInstanceName == null)
                    {
                        Logger.LogError("WriteConfigFile: Missing localInstanceName.");
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 1));
                        return false;
                    }
                    else if (localInstanceName == string.Empty)
                    {
                        // Default instance: the value is the bare machine name, for example "SRV".
                        serverDatabaseInstanceName = Environment.MachineName;
                    }
                    else
                    {
                        // Named instance: machine and instance joined by a backslash, for example
                        // "SRV" and "NAMED" give "SRV\NAMED".
                        serverDatabaseInstanceName = Environment.MachineName + @"\" + localInstanceName;
                    }

                    localDatabaseInstanceName = string.Empty;
                    // A bool formats as "True" or "False", so a Server gets value "True" and a
                    // Standalone gets "False".
                    checkUncSection = "\r\n        " +
                        String.Format(@"<add key=""MiriVia.CheckUnc"" value=""{0}""/>", installedType != InstalledType.Standalone);
                }
                else if (installedType == InstalledType.Client)
                {
                    // Null means the check-out setting is missing from the registry, which is
                    // reported as ConfigFileOtherError 2 before any file is touched.
                    bool? useClieOut = RegistryHelper.GetUseCheckOuts();
                    if (!useClieOut.HasValue)
                    {
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 2));
                        return false;
                    }
                    else if (useClieOut.Value) // = use checkouts = Server + LocalDB
                    {
                        if (localInstanceName == null)
                        {
                            Logger.LogError("WriteConfigFile: Missing localInstanceName.");
                            GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 3));
                            return false;
                        }

                        // Only this branch fills {1}. A null instance name is rejected first, but
                        // an empty name is written as an empty value.
                        localDatabaseInstanceName = "\r\n        " +
                            String.Format(@"<add key=""MiriVia.LocalDatabaseInstanceName"" value=""{0}""/>", localInstanceName);
                    }
                    else // Server only, no need for LocalDB
                    {
                        localDatabaseInstanceName = string.Empty;
                    }

                    // This file must already exist under the install path. Its absence is reported
                    // as ConfigFileOtherError 4, and nothing is written.
                    string pathConfigFileSwedish = Path.Combine(installPath, "Original\\Server\\Bureau.exe.config");
                    if (!File.Exists(pathConfigFileSwedish))
                    {
                        Logger.LogError(String.Format("WriteConfigFile: Missing Bureau.exe.config in folder \\Original\\Server. The file should have been copied from the client setup folder by the installation. Path: '{0}'", pathConfigFileSwedish));
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 4));
                        return false;
                    }

                    // For Client, the database server instance comes from the copied
                    // Original\Server config, not from this machine's name or its local instances.
                    serverDatabaseInstanceName = GetDatabaseServerInstanceFromBureauExeConfig(pathConfigFileSwedish);

                    checkUncSection = string.Empty;
                }
                else
                {
                    Logger.LogError(@"WriteConfigFile: Undefined value for InstalledType: {0}.", installedType.ToString());
                    GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 5));
                    return false;
                }

                // The template has exactly three placeholders. {1} and {2} are either empty or a
                // full "<add .../>" element with its own leading newline and indent, so they drop
                // cleanly into the appSettings block. Example: a Server named SRV with local
                // instance GALBEMEX gives value "SRV\GALBEMEX", then an empty {1} and a CheckUnc
                // element with value "True".
                configFileFormat = string.Format(configFileFormat, serverDatabaseInstanceName, localDatabaseInstanceName, checkUncSection);

                // The install-path file is written first. When installConfigOk is false, only the
                // Server's client copy below can still be written.
                if (installConfigOk)
                {
                    try
                    {
                        // Write the file:
                        FileSystemUtility.RemoveReadOnly(filePathWritten);
                        File.WriteAllText(filePathWritten, configFileFormat, Encoding.UTF8);
                        Logger.LogInfo("WriteConfigFile: Bureau.exe.config successfully written to {0}.", installPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("WriteConfigFile: Error writing to file {0}.\n{1}", filePathWritten, ex.ToString());
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileWriteError, 1));
                        return false;
                    }
                }

                // Runs after the install-path write. A failure here returns false while the first
                // file stays written.
                if ((installedType == InstalledType.Server) && (clientOk == true))
                {
                    try
                    {
                        FileSystemUtility.RemoveReadOnly(pathUsedInUpgrade);
                        File.WriteAllText(pathUsedInUpgrade, configFileFormat, Encoding.UTF8);
                        Logger.LogInfo("WriteConfigFile: Bureau.exe.config successfully written to {0}.", pathUsedInUpgrade);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("WriteConfigFile: Error writing to file {0}.\n{1}", pathUsedInUpgrade, ex.ToString());
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileClientInstallWriteError, 1));
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("WriteConfigFile: Exception when trying to create Bureau.exe.config\nException: {0}", e.ToString());
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 7));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes Version.ini into the client install path, not the task install path, taking the
        /// version from Bureau.exe in the task install path. It follows the same upgrade rule as
        /// WriteConfigFile: during an upgrade an existing file is kept, a warning is logged, and
        /// the result is true. A missing install path adds ConfigFileOtherError 6.
        /// </summary>
        public static bool WriteVersionIniFile()
        {
            try
            {
                string versionInifileFormat = @"[Version]
Version={0}
";

                string kbstodFullVersion = string.Empty;
                string installPath = GlobalState.Instance.SelectedTask.InstallPath;
                if (string.IsNullOrEmpty(installPath))
                {
                    GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 6));
                    return false;
                }

                // GetVersionInfo throws FileNotFoundException when Bureau.exe is missing, and the
                // outer catch turns that into ConfigFileOtherError 7.
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Path.Combine(installPath, "Bureau.exe"));
                kbstodFullVersion = $"{vi.ProductMajorPart}.{vi.ProductMinorPart}.{vi.ProductBuildPart}.{vi.FilePrivatePart}";

                string filePathWritten = Path.Combine(PathHelper.ClientInstallPath, "Version.ini");
                if (!new FileInfo(filePathWritten).Exists || !GlobalState.Instance.IsUpgrade)
                {
                    // Create contents:
                    string fileContents = string.Format(versionInifileFormat, kbstodFullVersion);

                    // Write the file:
                    try
                    {
                        FileSystemUtility.RemoveReadOnly(filePathWritten);
                        // Uses the system default encoding, unlike the UTF-8 config file written
                        // by WriteConfigFile.
                        File.WriteAllText(filePathWritten, fileContents, Encoding.Default);
                        Logger.LogInfo("WriteVersionIniFile: Version.ini successfully written to {0}.", filePathWritten);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("WriteVersionIniFile: Error writing to file '{0}'. Exception: \r\n{1}", filePathWritten, ex.ToString());
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileWriteError, 1));
                        return false;
                    }
                }
                else
                {
                    Logger.LogWarning("WriteVersionIniFile: Already existed a Version.ini file");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("WriteVersionIniFile: Exception when trying to create Version.ini \r\nException: {0}", e.ToString());
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.ConfigFileOtherError, 7));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores 1 or 0 in CheckedOutCustomersExists under the key from OpenBureauSubKey. When
        /// check-outs exist, it also shows a modal warning that blocks until the user presses OK.
        /// DoCheckedOutCustomersExist returns false on its own failures, so a failed query records
        /// 0 and shows no warning. Exceptions raised here add UnexplainedError 16.
        /// </summary>
        public static void HandleCheckedOutCustomersExists()
        {
            try
            {
                bool customersExist = DoCheckedOutCustomersExist();
                RegistryKey bureauRegKey = RegistryHelper.OpenBureauSubKey(true);
                if (bureauRegKey != null)
                {
                    // Stored as an int, so RegistryKey.SetValue writes a DWORD.
                    bureauRegKey.SetValue(@"CheckedOutCustomersExists", customersExist ? 1 : 0);
                }
                else
                {
                    Logger.LogError(@"HandleCheckedOutCustomersExists: Failed to open registrykey HKEY_LOCAL_MACHINE\SOFTWARE\RenvaFen\Galbemex Bureau with write access.");
                }

                if (customersExist)
                {
                    MessageBox.Show("Installationen av Galbemex Byråstöd har hittat företag med utcheckat material. Innan du uppgraderar från Galbemex Klient måste du checka in allt som är utcheckat.",
                                    GlobalState.Instance.ProductTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("HandleCheckedOutCustomersExists: Unexpected exception: {0}", ex);
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 16));
            }
        }

        /// <summary>
        /// Removes the value only if it is present, since DeleteValue with just a name throws when
        /// the value is missing. Every failure here is logged only as a warning.
        /// </summary>
        public static void RemoveCheckedOutCustomersExists() // Note: this is only used for Server and Standalone installations
        {
            try
            {
                RegistryKey bureauRegKey = RegistryHelper.OpenBureauSubKey(true);
                if (bureauRegKey != null)
                {
                    if (bureauRegKey.GetValue(@"CheckedOutCustomersExists") != null)
                    {
                        bureauRegKey.DeleteValue(@"CheckedOutCustomersExists");
                        Logger.LogInfo(@"RemoveCheckedOutCustomersExists: Removed registryvalue HKEY_LOCAL_MACHINE\SOFTWARE\RenvaFen\Galbemex Bureau\CheckedOutCustomersExists.");
                    }
                }
                else
                {
                    Logger.LogWarning(@"RemoveCheckedOutCustomersExists: Failed to open registrykey HKEY_LOCAL_MACHINE\SOFTWARE\RenvaFen\Galbemex Bureau with write access (this is not a severe error).");
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("RemoveCheckedOutCustomersExists: Unexpected exception (this is not a severe error): {0}", e.ToString());
            }
        }

        /// <summary>
        /// Picks a local SQL Server instance, connects to master with Windows authentication, and
        /// runs a batch that lists the databases holding checked-out rows. Returns true only when
        /// that list is non-empty. A missing instance, an empty list and an exception all return
        /// false, so a caller cannot tell a failure from the case where none exist.
        /// </summary>
        public static bool DoCheckedOutCustomersExist()
        {
            try
            {
                String serverInstance = Environment.MachineName;
                // The instance checked and the instance name used differ: GALBEMEX maps to \VISMA
                // and BRANELIA maps to \SPCS. Order matters: when both exist, GALBEMEX wins.
                if (SqlServerUtility.LocalInstanceExists(@"GALBEMEX"))
                {
                    serverInstance = serverInstance + @"\VISMA";
                }
                else if (SqlServerUtility.LocalInstanceExists(@"BRANELIA"))
                {
                    serverInstance = serverInstance + @"\SPCS";
                }
                else
                {
                    Logger.Log("DoCheckedOutCustomersExist: The query has not been run, because neither instance BRANELIA nor GALBEMEX were found.");
                    return false;
                }

                // Integrated Security=True connects as the Windows account running this process,
                // and the query starts in master because it walks the list of databases.
                String connectionString = String.Format(@"Data Source={0};Initial Catalog=master;Integrated Security=True;MultipleActiveResultSets=True", serverInstance);

                // The batch uses a cursor to visit every database not excluded by name. For each
                // database that has a user table with the given marker name, it counts CheckOut
                // rows with CheckedOut = 1 and stores the database name in a temp table, which it
                // returns at the end. QUOTENAME brackets each database name inside the dynamic
                // SQL, and the name itself is passed to sp_executesql as a parameter.
                List<String> dbWithChecketOutCustomersList = GetListOfStringFromSQL(
                    @"
                    DECLARE @SqlCommand nvarchar(4000)
                    CREATE TABLE #DbWithCheckedOutCustomers (databaseName nvarchar(500))
                    SET @SqlCommand = ''
                    DECLARE @DbName nvarchar(500)
                    DECLARE DbNames CURSOR FOR
                    SELECT [Name] FROM master..sysdatabases WHERE (Name NOT LIKE 'Bureau_%' AND Name NOT LIKE 'BRANELIA_Tid_%' AND Name NOT LIKE 'BRANELIA_Lön_%' AND Name NOT LIKE 'KHLON_%' AND Name NOT LIKE 'Time_Company%' AND Name NOT IN ('master', 'tempdb', 'model', 'msdb', 'pubs', 'Northwind', 'BRANELIA_System', 'BRANELIA_CommonDB', 'CommonPDB')) 
                    OPEN DbNames
                    FETCH DbNames INTO @DbName
                    WHILE @@Fetch_Status = 0
                    BEGIN
	                    SET @SqlCommand = 
		                    'IF EXISTS(SELECT NULL FROM ' + QUOTENAME(@DbName) + '..sysobjects WHERE xtype = ''U'' AND name = ''BRANELIA_Klient_DBInfo'')  
			                    IF ((SELECT COUNT(*) FROM ' + QUOTENAME(@DbName) + '..CheckOut WHERE CheckedOut = 1) > 0) 
				                    INSERT INTO #DbWithCheckedOutCustomers (databaseName) VALUES (@DbNameParam)'
	                    EXECUTE sp_executesql @SqlCommand, N'@DbNameParam nvarchar(500)', @DbNameParam = @DbName
	                    FETCH DbNames INTO @DbName
                    END
                    CLOSE DbNames
                    DEALLOCATE DbNames
                    SELECT * FROM #DbWithCheckedOutCustomers
                    DROP TABLE #DbWithCheckedOutCustomers
                    ", connectionString);

                // Every database found is logged by name before true is returned.
                if (dbWithChecketOutCustomersList.Count == 0)
                {
                    Logger.Log("DoCheckedOutCustomersExist: No klient-databases with checked-out customers were found.");
                }
                else
                {
                    foreach (string dbName in dbWithChecketOutCustomersList)
                    {
                        Logger.Log("DoCheckedOutCustomersExist: Klient-database {0} has checked-out customers.", dbName);
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("DoCheckedOutCustomersExist: The query has not been run, due to an exception:\n{0}", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Fills a DataSet through SqlDataAdapter and returns the first column of each row as a
        /// string, in result order. Fill opens and closes the connection itself. If a batch returns
        /// several result sets, only the first, named "table", is read. DBNull.ToString gives an
        /// empty string, so null cells become "". A SqlException is logged with the command text
        /// and rethrown, while other exceptions pass through without logging.
        /// </summary>
        public static List<String> GetListOfStringFromSQL(string sqlCommand, string sqlConnectionString)
        {
            List<String> returnResult = new List<String>();
            DataTable dataTable;
            try
            {
                using SqlConnection cnDatabase = new SqlConnection(sqlConnectionString);
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand, cnDatabase);
                DataSet dataSet = new DataSet();
                da.Fill(dataSet, @"table");
                dataTable = dataSet.Tables[@"table"];
            }
            catch (SqlException sqlEx)
            {
                Logger.Log("Exception when trying to run SQL command:\n" + sqlCommand);
                throw sqlEx;
            }

            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    returnResult.Add(row[0].ToString());
                }
            }

            return returnResult;
        }

        /// <summary>
        /// The instance is read from Bureau.exe.config in the task install path. A missing config
        /// file makes the reader return an empty string, which comes back here unchanged. A value
        /// without a backslash, which is a default instance, is returned whole, for example "SRV".
        /// </summary>
        public static String ServerMachineName
        {
            get
            {
                String returnString = String.Empty;
                try
                {
                    String instanceName = CommonTaskFunctions.GetDatabaseServerInstanceFromBureauExeConfig(Path.Combine(GlobalState.Instance.SelectedTask.InstallPath, "Bureau.exe.config"));

                    if (instanceName.Contains(@"\"))
                    {
                        // Keeps the part before the first backslash. Example: "SRV\GALBEMEX" gives
                        // "SRV". An empty string is returned on any failure.
                        returnString = instanceName.Substring(0, instanceName.IndexOf(@"\"));
                    }
                    else
                    {
                        returnString = instanceName;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning("ServerMachineName: Exception: {0}", e.ToString());
                }
                return returnString;
            }
        }

        #region Bureau.exe.config

        /// <summary>
        /// Extracts the MiriVia.DatabaseServerInstance value from a Bureau.exe.config file. 
        /// </summary>
        /// <param name="configFileFullPath">Full path, including filename.</param>
        /// <returns>Database server instance name or empty string if the config file is missing.</returns>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">If the file isn't valid/readable</exception>
        public static String GetDatabaseServerInstanceFromBureauExeConfig(String configFileFullPath)
        {
            
            // A missing file returns an empty string rather than throwing, so callers receive ""
            // as the instance name.
            if (!File.Exists(configFileFullPath))
            {
                Logger.LogWarning("GetDatabaseServerInstanceFromBureauExeConfig: Bureau.exe.config is missing");
                return string.Empty;
            }

            // ConfigurationUserLevel.None opens the mapped file as an application-level
            // configuration merged over machine.config, without changing the running process's own
            // configuration.
            Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configFileFullPath }, ConfigurationUserLevel.None);
            // Throws NullReferenceException when the file exists but has no
            // MiriVia.DatabaseServerInstance key, because the indexer returns null for a
            // missing key. A malformed file surfaces as ConfigurationErrorsException. Callers wrap
            // this in try/catch; WriteConfigFile's outer catch turns it into ConfigFileOtherError
            // 7.
            return configuration.AppSettings.Settings["MiriVia.DatabaseServerInstance"].Value;
        }

        #endregion Bureau.exe.config

        #region Registry

        /// <summary>
        /// Reads XSQL from the App Paths key for Bureau.exe under the key returned by
        /// SystemUtility.GetLocalMachineSoftwareKey32. The result is true only for the integer 1. A
        /// missing key logs a warning, an exception is logged as an error, and both give false.
        /// </summary>
        public static bool GetXSqlFromReg
        {
            get
            {
                bool isXSQL = false;
                try
                {
                    RegistryKey subKey1 = SystemUtility.GetLocalMachineSoftwareKey32();
                    String subKey2 = @"Microsoft\Windows\CurrentVersion\App Paths\Bureau.exe";
                    RegistryKey bureauEXE = subKey1.OpenSubKey(subKey2);
                    if (bureauEXE != null)
                    {
                        // REG_DWORD storage:
                        if (((int?)bureauEXE.GetValue("XSQL")) == 1)
                        {
                            Logger.LogInfo("GetXSqlFromReg: This is an XSQL installation.");
                            isXSQL = true;
                        }
                    }
                    else
                    {
                        Logger.LogWarning("GetXSqlFromReg: Unable to retrieve regsitry value XSQL. Treating this as a standard installation.");
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError($"GetXSqlFromReg: {e.ToString()}");
                }

                return isXSQL;
            }
        }

        #endregion
        
        /// <summary>
        /// Removes two port exceptions by their stored rule names, TCP 1433 and UDP 1434, and then
        /// the application exception for sqlservr.exe. Nothing here catches exceptions, so a
        /// failure reaches the caller.
        /// </summary>
        public static void RemoveOldFirewallRules()
        {
            WindowsFirewallUtility.RemovePortException(1433, WindowsFirewallUtility.FwProtocol.TCP, GUI.OldFirewallPort1433RuleName);
            WindowsFirewallUtility.RemovePortException(1434, WindowsFirewallUtility.FwProtocol.UDP, GUI.OldFirewallPort1434RuleName);
            WindowsFirewallUtility.RemoveApplicationByFileName("sqlservr.exe");
        }
    }
}
