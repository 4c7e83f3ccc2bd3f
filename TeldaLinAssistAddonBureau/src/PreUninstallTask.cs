/*
 * Prepares a Bureau uninstall once the shared task initialisation succeeds: it unregisters the
 * Bureau.exe COM server and the Outlook add-in, conditionally unregisters the smi helper
 * executables, removes the data shares on a server install and deletes configuration files. The
 * COM-server section status reflects the combined result of the first two unregistrations, while
 * the file section status reflects the share-removal result. Failures inside the helper methods
 * are logged and the sequence carries on; only an exception escaping Perform records an
 * unexplained-error issue.
 */
using System;
using System.Linq;

using Microsoft.Win32;


using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities;


using TeldaLin.Assist.Client.Utilities.Misc;

using System.IO;

namespace TeldaLin.Assist.Addon.Bureau
{
    /// <summary>
    /// A task that performs a preuninstall check.
    /// </summary>
    public class PreUninstallTask : BureauBaseTask
    {
        public override TaskType TaskType
        {
            get { return TaskType.BureauPreUninstall; }
        }



        /// <summary>
        /// Reads the SharedDLLs reference counts in the 32-bit registry view for smi32.exe and, on
        /// a 64-bit OS, smi64.exe, and unregisters each executable only when its count is exactly
        /// 1; a count of 2 or more leaves it registered.
        /// </summary>
        private void UnRegsiterSmi()
        {
            string SharedDllsKeyPath = @"Microsoft\Windows\CurrentVersion\SharedDLLs";


            try
            {
                RegistryKey LocalMachineSoftware32 = SystemUtility.GetLocalMachineSoftwareKey32();


                try
                {
                    // OpenSubKey returns null when the key is missing, so each GetValue below then
                    // throws into its own catch rather than this one.
                    RegistryKey SharedDllsKey = LocalMachineSoftware32.OpenSubKey(SharedDllsKeyPath);

                    string ExeName = "smi32.exe";

                    string TargetPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles)
                        + @"\Visma Smi\";


                    try
                    {
                        // A missing value unboxes null and throws, and a non-integer value fails
                        // the cast; both are caught here so the 64-bit check still runs.
                        if (((int)SharedDllsKey.GetValue(TargetPath + ExeName)) == 1)
                        {
                            MiscUtilities.UnRegisterComServer(
                                ExeName,
                                TargetPath,
                                false
                                );
                        }
                    }
                    catch (Exception Ex)
                    {
                        Logger.LogError("Exception getting reference counter for smi32.exe from registry.\n{0}", Ex.ToString());
                    }


                    if (SystemUtility.IsOs64())
                    {
                        string ExeName64 = "smi64.exe";

                        try
                        {
                            if (((int)SharedDllsKey.GetValue(TargetPath + ExeName64)) == 1)
                            {
                                MiscUtilities.UnRegisterComServer(
                                    ExeName64,
                                    TargetPath,
                                    false
                                    );
                            }
                        }
                        catch (Exception Ex)
                        {
                            Logger.LogError("Exception getting reference counter for smi64.exe from registry.\n{0}", Ex.ToString());
                        }
                    }
                }
                catch (Exception Ex)
                {
                    Logger.LogError("Exception opening HKLM/Software.\n{0}", Ex.ToString());
                }
            }
            catch (Exception Ex)
            {
                Logger.LogError("Exception getting HKLM/Software.\n{0}", Ex.ToString());
            }
        }


        /// <summary>
        /// Handles the 32-bit and 64-bit registry views independently, attempting each only where
        /// the add-in's COM class is registered, and returns false if either attempt fails or
        /// throws; a skipped view counts as success.
        /// </summary>
        private bool UnregisterOutlookAddin()
        {
            bool NoFailureEncountered = true;

            bool ServerAddIn32 = RegistryHelper.IsComClassRegistered(CommonTaskFunctions.OutlookAddinProgId, RegistryView.Registry32);

            // The && skips the 64-bit registry lookup entirely when no 64-bit regasm is available,
            // so that view is then treated as not registered.
            bool ServerAddIn64 = CommonTaskFunctions.Is64BitRegAsmAvailable() && RegistryHelper.IsComClassRegistered(CommonTaskFunctions.OutlookAddinProgId, RegistryView.Registry64);

            if(ServerAddIn32)
            {
                try
                {
                    if (!MiscUtilities.UnRegisterComServer(CommonTaskFunctions.OutlookAddinFileName, true))
                    {
                        Logger.LogWarning("UnregisterOutlookAddin: Failed to unregister the Outlook add-in for 32-bit Outlook.");

                        NoFailureEncountered = false;
                    }
                }
                catch (Exception Ex)
                {
                    Logger.LogWarning("UnregisterOutlookAddin: Exception unregistering the Outlook add-in for 32-bit Outlook.\n{0}", Ex.ToString());

                    NoFailureEncountered = false;
                }
            }
            else
            {
                Logger.LogInfo("UnregisterOutlookAddin: Skipped 32-bit, the Outlook add-in is not registered there.");
            }



            // This branch runs even after a 32-bit failure, so both views always get an attempt.
            if (ServerAddIn64)
            {
                try
                {
                    if (!MiscUtilities.HandleComServerRegistration_x64FrameWork(CommonTaskFunctions.OutlookAddinFileName, false))
                    {
                        Logger.LogWarning("UnregisterOutlookAddin: Failed to unregister the Outlook add-in for 64-bit Outlook.");

                        NoFailureEncountered = false;
                    }
                }
                catch (Exception Ex)
                {
                    Logger.LogWarning("UnregisterOutlookAddin: Exception unregistering the Outlook add-in for 64-bit Outlook.\n{0}", Ex.ToString());

                    NoFailureEncountered = false;
                }
            }
            else
            {
                Logger.LogInfo("UnregisterOutlookAddin: Skipped 64-bit, the Outlook add-in is not registered there or 64-bit regasm is missing.");
            }

            return NoFailureEncountered;
        }


        public override void Perform(Logger logger, GlobalState globalState)
        {
            // A failed initialisation returns before any section status is set.
            if (!CommonTaskFunctions.InitTask())
            {
                return;
            }

            try
            {
                // Both sections are marked Working before any step, so each shows progress even if
                // an exception aborts the task early.
                base.SetStatus(GUI.SectionCOMServer, StatusTypes.Working);
                base.SetStatus(GUI.SectionFile, StatusTypes.Working);


                // Determine actions depending on if it is PCS Server or Client
                InstalledType Type = RegistryHelper.GetInstalledType();



                base.SetStatus(GUI.SectionCOMServer, StatusTypes.Performing);




                // The Bureau.exe result seeds the combined flag; the add-in is still unregistered
                // when this fails.
                bool UnregistrationSucceed = MiscUtilities.UnRegisterComServer("Bureau.exe", true);


                if (!UnregisterOutlookAddin())
                {
                    UnregistrationSucceed = false;
                }


                // Only when both unregistrations succeed is the section marked Success; otherwise
                // it gets Warning, not Error, and the task continues.
                if (UnregistrationSucceed)
                {
                    base.SetStatus(GUI.SectionCOMServer, StatusTypes.Success);
                }
                else
                {
                    base.SetStatus(GUI.SectionCOMServer, StatusTypes.Warning);
                }






                // The smi unregistration returns nothing and only logs, so it never changes a
                // section status.
                UnRegsiterSmi();









                // Defaults to true so a non-server install, which skips share removal, ends with
                // the file section marked Success.
                bool RemainingInstallFilesFoundAfterUninstall = true;


                base.SetStatus(GUI.SectionFile, StatusTypes.Performing);

                // When a local Bureau data share exists its path becomes the base data path before
                // share removal; with no share the null-conditional yields null and the stored
                // path stays unchanged.
                string PotentialServerPath = FileSystemUtility.FindShare(GUI.BureauDataShareName)?.Path0;

                if (PotentialServerPath != null)
                {
                    RegistryHelper.BaseDataPath = PotentialServerPath;
                }

                // Only a server install removes shares; the two out values are not used
                // afterwards.
                if (Type == InstalledType.PCS_Server)
                {
                    bool TemporaryShareRemovalSuccess;
                    bool PermamentSharingActive;

                    RemainingInstallFilesFoundAfterUninstall = CommonTaskFunctions.RemoveShares(
                            out TemporaryShareRemovalSuccess,
                            out PermamentSharingActive
                            );
                }



                /**
                * Delete config files
                */
                string InstallPath = GlobalState.Instance.SelectedTask.InstallPath;
                // Read before deletion; a null result skips the client files and the
                // ServerSupportFileLocalPath deletion below, which combines it without a null check.
                string ClientPath  = PathHelper.ClientInstallPath;


                // Each config delete is skipped when its folder path is null or empty.
                if (!string.IsNullOrEmpty(InstallPath))
                {
                    FileSystemUtility.DeleteFile(Path.Combine(InstallPath, "Bureau.exe.config"));
                }

                if (!string.IsNullOrEmpty(ClientPath))
                {
                    FileSystemUtility.DeleteFile(Path.Combine(ClientPath, "Bureau.exe.config"));
                    FileSystemUtility.DeleteFile(Path.Combine(ClientPath, "Version.ini"));
                }


                if (Type == InstalledType.PCS_Server && !string.IsNullOrEmpty(ClientPath))
                {
                    FileSystemUtility.DeleteFile(PathHelper.ServerSupportFileLocalPath);
                }





                // The file section status depends only on the share-removal result or its default;
                // the file deletions above do not affect it.
                if (RemainingInstallFilesFoundAfterUninstall)
                {
                    base.SetStatus(GUI.SectionFile, StatusTypes.Success);
                }
                else
                {
                    base.SetStatus(GUI.SectionFile, StatusTypes.Error);
                }





            }
            catch (Exception Ex)
            {
                // Any exception records an unexplained-error issue with code 5 and leaves both
                // section statuses as they were last set.
                Logger.LogError("Exception during preuninstall.\n{0}", Ex.ToString());
                GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(IssueType.UnexplainedError, 5));
            }
        }
    }
}
