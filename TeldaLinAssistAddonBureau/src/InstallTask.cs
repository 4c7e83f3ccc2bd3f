/*
 * Runs the install-time configuration for the product and then builds a summary panel for the
 * finish screen. Perform first checks CommonTaskFunctions.InitTask and then calls the static
 * PerformInstall. PerformInstall works through six sections in a fixed order: base test, database,
 * COM server, network, file and finish. Each section is marked through SetStatus, and problems are
 * recorded as issues built by IssueFactory in GlobalState.Instance.Results.Issues. Perform then
 * builds label text from the installed type read from the registry and adds it to the results'
 * summary controls. Exceptions thrown inside either stage's try block are logged and turned into
 * an UnexplainedError issue instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Utilities.Misc;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Addon.Bureau
{
    /// <summary>
    /// Reports itself as TaskType.Install. Its static PerformInstall takes any BaseTask, and only
    /// the moved-data-root check inside it depends on the passed task being an install task.
    /// </summary>
    public class InstallTask : BureauBaseTask
    {
        public override TaskType TaskType
        {
            get { return TaskType.Install; }
        }

        public override void Perform(Logger logger, GlobalState globalState)
        {
            // When InitTask reports failure, the method returns before any section status is set
            // and no summary is added.
            if (!CommonTaskFunctions.InitTask())
            {
                return;
            }
            // PerformInstall catches its own exceptions, so the summary below is still built when
            // configuration stopped partway.
            PerformInstall(this);

            try
            {
                // This wrapper control holds the summary label; its top and left margins are the
                // only layout set on it.
                UserControl genericInformation = new UserControl();
                Padding margin = genericInformation.Margin;
                margin.Top = 7;
                margin.Left = 41; // align with other labels
                genericInformation.Margin = margin;
                genericInformation.AutoSize = true;

                Label labelServer = new Label();
                labelServer.Font = new Font("Microsoft Sans Serif", 8.0F);
                labelServer.AutoSize = true;

                var buildText2 = string.Empty;
                // The installed type is read from the registry again here, independently of the
                // read inside PerformInstall.
                var insttype2 = RegistryHelper.GetInstalledType();

                // Only STANDALONE_AND_SERVER gets the server paragraph. It also enters the next
                // block, so its text is the server paragraph, a blank line, the standalone
                // paragraph and then the data path.
                if (insttype2 == InstalledType.STANDALONE_AND_SERVER)
                {
                    // A UNC path built from the machine name and the client share name, e.g.
                    // machine SRV01 and share X give \\SRV01\X\.
                    string serverPath = $"\\\\{Environment.MachineName}\\{GUI.ClientInstallShareName}\\";
                    // Backslash-n sequences in the resource text become real line breaks first,
                    // then serverPath fills the {0} placeholder.
                    string finishServerText = GUI.FinishTextServer.Replace("\\n", "\n");
                    buildText2 += string.Format(finishServerText, serverPath);
                    buildText2 += "\n\n";
                }
                if (insttype2 == InstalledType.STANDALONE_AND_SERVER || insttype2 == InstalledType.STANDALONE)
                {
                    var baseDataPath = RegistryHelper.BaseDataPath;
                    // A trailing backslash is added when missing, e.g. C:\Data becomes C:\Data\,
                    // while C:\Data\ stays unchanged.
                    if (!baseDataPath.EndsWith("\\"))
                    {
                        baseDataPath += "\\";
                    }

                    buildText2 += GUI.FinishTextStandaloneAndServer;
                    buildText2 += "\n";
                    buildText2 += baseDataPath;
                }
                // A CLIENT gets only the client text. Any other type, such as NONE, matches no
                // block and leaves the label text empty.
                if (insttype2 == InstalledType.CLIENT)
                {
                    buildText2 += GUI.FinishTextClient;
                }
                labelServer.Text = buildText2;

                genericInformation.Controls.Add(labelServer);
                GlobalState.Instance.Results.SummaryControls.Add(genericInformation);
                // ShowFinishLabel is cleared only after the custom control is added. If building
                // the summary throws, the flag keeps its previous value, because the catch only
                // logs and adds an issue.
                GlobalState.Instance.Results.ShowFinishLabel = false;
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception when adding custom GUI-components for installtask.\n{0}", ex.ToString());
                // Occurrence code 14 distinguishes this failure from the UnexplainedError with
                // code 2 raised in PerformInstall.
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 14));
            }
        }

        /// <summary>
        /// Performs the installation configuration steps for the given task.
        /// </summary>
        /// <param name="task">Callers instance of the task</param>
        public static void PerformInstall(BaseTask task)
        {
            try
            {
                // All six sections are set to Pending before any work, so every section has a
                // status even if the method returns or throws early.
                task.SetStatus(GUI.SectionBaseTest, StatusTypes.Pending);
                task.SetStatus(GUI.SectionDatabase, StatusTypes.Pending);
                task.SetStatus(GUI.SectionCOMServer, StatusTypes.Pending);
                task.SetStatus(GUI.SectionNetwork, StatusTypes.Pending);
                task.SetStatus(GUI.SectionFile, StatusTypes.Pending);
                task.SetStatus(GUI.SectionFinishConfiguration, StatusTypes.Pending);

                task.SetStatus(GUI.SectionBaseTest, StatusTypes.Running);

                // When the application is running, the method returns with the base test still
                // Running and the other sections Pending; no issue is added here.
                if (CommonTaskFunctions.IsApplicationRunning())
                {
                    return;
                }

                var instType = RegistryHelper.GetInstalledType();
                var instVariant = RegistryHelper.InstalledVariant;
                var instCountry = RegistryHelper.InstalledCountry;

                // An install type of NONE, a variant of 0 or a country of 0 adds a critical
                // MissingKeyOrFile issue, but configuration still continues with those values.
                if (instType == InstalledType.NONE || instVariant == 0 || instCountry == 0)
                {
                    GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.MissingKeyOrFile, 1));
                }

                bool useCheckouts = false;
                // useCheckouts stays false for every non-client type. For a client, a missing
                // registry flag adds MissingKeyOrFile with code 2 and leaves it false.
                if (instType == InstalledType.CLIENT)
                {
                    var checkouts = RegistryHelper.GetUseCheckOuts();
                    if (!checkouts.HasValue)
                    {
                        GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.MissingKeyOrFile, 2));
                    }
                    else
                    {
                        useCheckouts = checkouts.Value;
                    }
                }

                MiscUtilities.CheckMemoryRequirement();
                task.SetStatus(GUI.SectionBaseTest, StatusTypes.OK);

                // ***** configure db
                task.SetStatus(GUI.SectionDatabase, StatusTypes.Running);

                // When GetXSqlFromReg is set, the installation is treated as XSQL: the database
                // and network sections are marked SkippedOnFailure instead of being configured.
                if (!CommonTaskFunctions.GetXSqlFromReg)
                {
                    // An instance is configured for STANDALONE_AND_SERVER, for STANDALONE, or for
                    // a client that uses checkouts. The returned status becomes the section
                    // status, and a non-OK result is only logged here.
                    if ((instType == InstalledType.STANDALONE_AND_SERVER || instType == InstalledType.STANDALONE) || useCheckouts)
                    {
                        var status = MiscUtilities.ConfigureInstance(instType);
                        Logger.LogInfo("SectionDatabase: ConfigureInstance returnvalue: {0}", status);

                        task.SetStatus(GUI.SectionDatabase, status);

                        if (status != StatusTypes.OK)
                        {
                            Logger.LogError("Database configuration failed.");
                        }
                    }
                    else
                    {
                        Logger.LogInfo("SectionDatabase skipped (Client without checkout possibility).");
                        task.SetStatus(GUI.SectionDatabase, StatusTypes.SkippedOnFailure);
                    }
                }
                else
                {
                    task.SetStatus(GUI.SectionDatabase, StatusTypes.SkippedOnFailure);
                    Logger.Log("Skipping database configuration, this is an XSQL installation.");
                }

                // ***** configure com-server
                task.SetStatus(GUI.SectionCOMServer, StatusTypes.Running);

                // Collects the outcome of the COM registrations. Any one returning false makes the
                // section Error, but each registration is still attempted.
                var singleRunSuccess = true;

                // register bureau.exe
                if (!MiscUtilities.RegisterComServer("Bureau.exe", true))
                {
                    singleRunSuccess = false;
                }

                // register BureauOutlookAddin
                if (!MiscUtilities.RegisterComServer(CommonTaskFunctions.OutlookAddinFileName, true))
                {
                    singleRunSuccess = false;
                }

                // register regasm for 64-bit .NET Framework
                if (CommonTaskFunctions.Is64BitRegAsmAvailable() && !MiscUtilities.HandleComServerRegistration_x64FrameWork(CommonTaskFunctions.OutlookAddinFileName, true))
                {
                    singleRunSuccess = false;
                }

                // The result of RegisterSmi does not affect singleRunSuccess; that method catches
                // and logs its own exceptions.
                RegisterSmi();

                if (singleRunSuccess)
                {
                    task.SetStatus(GUI.SectionCOMServer, StatusTypes.OK);
                }
                else
                {
                    task.SetStatus(GUI.SectionCOMServer, StatusTypes.Error);
                }

                // ******* Configure network
                task.SetStatus(GUI.SectionNetwork, StatusTypes.Running);
                if (!CommonTaskFunctions.GetXSqlFromReg)
                {
                    // Only STANDALONE_AND_SERVER changes the firewall, removing the old rules
                    // before configuring new ones. Other non-XSQL types still get OK for this
                    // section.
                    if (instType == InstalledType.STANDALONE_AND_SERVER)
                    {
                        CommonTaskFunctions.RemoveOldFirewallRules();
                        MiscUtilities.ConfigureFirewall();
                    }
                    task.SetStatus(GUI.SectionNetwork, StatusTypes.OK);
                }
                else
                {
                    task.SetStatus(GUI.SectionNetwork, StatusTypes.SkippedOnFailure);
                    Logger.Log("Skipping network configuration. This is an XSQL installation");
                }

                // ***** configure datafolders and shares, write confighandler file, copy/update files
                StatusTypes fileConfig = StatusTypes.Running;
                // fileConfig starts at Running, and each step's outcome is merged into it through
                // Status.UpdateStatus. A failure in folders and shares or in the config file
                // merges in Error.
                task.SetStatus(GUI.SectionFile, fileConfig);

                if (!CommonTaskFunctions.ConfigureDataFoldersAndShares(instType, instCountry))
                {
                    fileConfig = Status.UpdateStatus(fileConfig, StatusTypes.Error);
                }

                if (!CommonTaskFunctions.WriteConfigFile(instType))
                {
                    fileConfig = Status.UpdateStatus(fileConfig, StatusTypes.Error);
                }

                if (instType == InstalledType.STANDALONE_AND_SERVER)
                {
                    CommonTaskFunctions.WriteVersionIniFile();
                }

                CommonTaskFunctions.ArchiveMSILog();

                // Installs other than CLIENT copy AppData.ini from the install path's
                // Original\Appdata folder to CommonData under the base data path. The copy status
                // is merged into fileConfig.
                if (instType != InstalledType.CLIENT)
                {
                    var iniSource = Path.Combine(task.InstallPath, @"Original\Appdata\AppData.ini");
                    var iniDest = Path.Combine(RegistryHelper.BaseDataPath, @"CommonData\AppData.ini");
                    fileConfig = Status.UpdateStatus(fileConfig, MiscUtilities.CopyLicenseInfoFile(iniSource, iniDest));
                }

                // If no step moved the status off Running, the section ends as OK; otherwise the
                // merged result is kept.
                if (fileConfig == StatusTypes.Running)
                {
                    fileConfig = Status.UpdateStatus(fileConfig, StatusTypes.OK);
                }

                task.SetStatus(GUI.SectionFile, fileConfig);

                // ***** finish the install
                task.SetStatus(GUI.SectionFinishConfiguration, StatusTypes.Running);

                // PerformInstall accepts tasks of any type, and the moved data root check runs
                // only when the passed task is an install task.
                if (task.TaskType == TaskType.Install)
                {
                    CheckMovedSqlDataRoot(instType);
                }

                if (instType == InstalledType.STANDALONE_AND_SERVER)
                {
                    MiscUtilities.CheckMissingServicePackOnVista();
                }

                CommonTaskFunctions.RemoveCheckedOutCustomersExists();
                CommonTaskFunctions.RemoveBlock();
                task.SetStatus(GUI.SectionFinishConfiguration, StatusTypes.OK);
            }
            catch (Exception ex)
            {
                // An exception leaves every section at whatever status it had reached and adds
                // UnexplainedError with code 2.
                Logger.LogError("Exception during configuration.\n{0}", ex.ToString());
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 2));
            }
        }

        /// <summary>
        /// Registers the shared COM servers smi32.exe and, on a 64-bit OS, smi64.exe, the counterpart
        /// of PreUninstallTask's unregistration. Failures are only logged.
        /// </summary>
        private static void RegisterSmi()
        {
            // Both registrations use this folder under Common Program Files, which ends in a
            // backslash.
            string TargetPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Visma Smi\";
            try
            {
                MiscUtilities.RegisterComServer("smi32.exe", TargetPath, false);
                // smi64.exe is registered only on a 64-bit OS. If the smi32.exe call throws,
                // smi64.exe is not attempted, and the exception is logged.
                if (SystemUtility.IsOs64())
                {
                    MiscUtilities.RegisterComServer("smi64.exe", TargetPath, false);
                }
            }
            catch (Exception Ex)
            {
                Logger.LogError("Exception registering smi32.exe or smi64.exe.\n{0}", Ex.ToString());
            }
        }

        /// <summary>
        /// Handles the registry value OldMsdeSqlDataRoot at most once per value. The value is
        /// deleted after being handled, so a later call finds nothing and only logs info.
        /// </summary>
        public static void CheckMovedSqlDataRoot(InstalledType installedType)
        {
            var bureauKey = RegistryHelper.OpenBureauSubKey(true);
            var oldMsdeSqlDataRootValue = bureauKey.GetValue("OldMsdeSqlDataRoot");
            if (oldMsdeSqlDataRootValue != null)
            {
                var oldMsdeSqlDataRoot = Convert.ToString(oldMsdeSqlDataRootValue);

                // A client whose checkout flag is false gets a log entry and a deleted value but
                // no issue. A client with the flag missing or true falls through to the warning,
                // as other types do.
                if (installedType == InstalledType.CLIENT)
                {
                    var checkouts = RegistryHelper.GetUseCheckOuts();
                    if (checkouts.HasValue)
                    {
                        checkouts = RegistryHelper.GetUseCheckOuts();
                        if (checkouts.Value == false)
                        {
                            Logger.LogWarning("CheckMovedSqlDataRoot: This is a client install without checkout option - no warning are given. Old database folder: {0}.", oldMsdeSqlDataRoot);
                            bureauKey.DeleteValue("OldMsdeSqlDataRoot");
                            return;
                        }
                    }
                }

                // The new location is the default data directory of the configured SQL Server.
                // Both paths go into the issue details, each prefixed with a localized label.
                string newMovedLocation = SqlServerUtility.DefaultDataDir(MiscUtilities.GetSQLServer());
                var details = new List<string>();
                details.Add(
                    $"{Issues.WarningMovedSqlDataRoot_details50_oldpath} {oldMsdeSqlDataRoot}");
                details.Add(
                    $"{Issues.WarningMovedSqlDataRoot_details50_newpath} {newMovedLocation}");

                Logger.LogWarning(
                    "CheckMovedSqlDataRoot: Old database folder: {0}, Current database folder: {1}",
                    oldMsdeSqlDataRoot, newMovedLocation);

                // The warning is a Recommendation-severity issue with occurrence code 1 that
                // carries both paths as details.
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.WarningMovedSqlDataRoot, 1, details));

                bureauKey.DeleteValue("OldMsdeSqlDataRoot");
            }
            else
            {
                Logger.LogInfo("CheckMovedSqlDataRoot: Registry value OldMsdeSqlDataRoot does not exist.");
            }
        }
    }
}
