/*
 * Builds the paths the Bureau tasks use: a log archive folder under the temp directory, the local
 * client-setup folder under the selected task's install path, and UNC folders for the server's
 * client-install and data shares. The two server support file paths join one fixed file name to
 * either the local or the UNC client-setup folder. Every property recomputes its value from global
 * state on each read.
 */
using System;
using System.IO;

using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities;



namespace TeldaLin.Assist.Addon.Bureau
{
    public static class PathHelper
    {
        public static string LogArchive
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), @"Galbemex log archive\");
            }
        }



        public static string ClientInstallPath
        {
            get
            {
                string Path = GlobalState.Instance.SelectedTask.InstallPath;

                if (!string.IsNullOrEmpty(Path))
                {
                    // Example: an install path of C:\Prog becomes C:\Prog\Client Setup\, with the
                    // backslash appended only when the combined path lacks one.
                    Path = System.IO.Path.Combine(Path, "Client Setup");

                    if (!Path.EndsWith(@"\"))
                    {
                        Path += @"\";
                    }
                }
                else
                {
                    // A null or empty install path is returned as it is and only logged as a
                    // warning.
                    Logger.LogWarning("ClientInstallPath: Could not retrieve install path.");
                }

                return(Path);
            }
        }



        public static string ServerSupportFileLocalPath
        {
            get
            {
                return Path.Combine(ClientInstallPath, "ServerSupportFile.vae");
            }
        }



        public static string ServerSupportFileUNCPath
        {
            get
            {
                return Path.Combine(ServerClientSetupUNCPath, "ServerSupportFile.vae");
            }
        }



        public static string ServerClientSetupUNCPath
        {
            get
            {
                // With server SRV and share Setup this yields \\SRV\Setup\, always ending in a
                // backslash so Path.Combine can append a file name.
                return string.Format(@"\\{0}\{1}\", CommonTaskFunctions.ServerMachineName, GUI.ClientInstallShareName);
            }
        }


        public static string ServerClientDataUNCPath
        {
            get
            {
                return string.Format(@"\\{0}\{1}\", CommonTaskFunctions.ServerMachineName, GUI.BureauDataShareName);
            }
        }
    }
}
