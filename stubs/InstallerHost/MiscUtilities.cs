// Stand-in for the installer host's installation helpers (TeldaLin.Assist.Client.Utilities.Misc); each answers from this machine; see README, stubs/InstallerHost.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using TeldaLin.Assist.Client.Utilities.CommonIssues;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities.Misc
{
    public static class MiscUtilities
    {
        /// <summary>The SQL Server instance the product installs.</summary>
        private const string ProductInstanceName = "GALBEMEX";
        private const ulong MinimumMemory = 1024UL * 1024 * 1024;

        /// <summary>
        /// The product's local SQL Server instance: its name, empty for the default instance, or
        /// null when this machine has none.
        /// </summary>
        public static string GetInstanceName()
        {
            if (SqlServerUtility.LocalInstanceExists(ProductInstanceName))
            {
                return ProductInstanceName;
            }
            return SqlServerUtility.LocalInstanceExists("MSSQLSERVER") ? string.Empty : null;
        }

        /// <summary>The local server as a client names it: MACHINE or MACHINE\INSTANCE.</summary>
        public static string GetSQLServer()
        {
            string instance = GetInstanceName();
            return string.IsNullOrEmpty(instance) ? Environment.MachineName : Environment.MachineName + @"\" + instance;
        }

        /// <summary>Makes sure the local instance's service runs and starts with Windows.</summary>
        public static StatusTypes ConfigureInstance(InstalledType installedType)
        {
            string instance = GetInstanceName();
            if (instance == null)
            {
                Logger.LogError("ConfigureInstance: No local SQL Server instance on this machine ({0}).", installedType);
                return StatusTypes.Error;
            }
            string serviceName = instance == string.Empty ? "MSSQLSERVER" : "MSSQL$" + instance;
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(2));
                    }
                    Logger.LogInfo("ConfigureInstance: Service {0} is running.", serviceName);
                    return StatusTypes.OK;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ConfigureInstance: Service {0} could not be started.\n{1}", serviceName, ex);
                return StatusTypes.Error;
            }
        }

        /// <summary>Lets other machines reach the local instance through the firewall.</summary>
        public static bool ConfigureFirewall()
        {
            string instance = GetInstanceName();
            string binRoot = instance == null ? null : SqlServerUtility.InstanceValue(instance == string.Empty ? "MSSQLSERVER" : instance, "Setup", "SQLBinRoot");
            if (binRoot == null)
            {
                Logger.LogWarning("ConfigureFirewall: No local SQL Server instance on this machine.");
                return false;
            }
            return WindowsFirewallUtility.AddApplication($"SQL Server ({GetSQLServer()})", Path.Combine(binRoot, "sqlservr.exe"));
        }

        public static bool RegisterComServer(string fileName, bool managed)
        {
            return RegisterComServer(fileName, GlobalState.Instance.SelectedTask.InstallPath, managed);
        }

        public static bool RegisterComServer(string fileName, string folder, bool managed)
        {
            return HandleComServer(fileName, folder, managed, true, false);
        }

        public static bool UnRegisterComServer(string fileName, bool managed)
        {
            return UnRegisterComServer(fileName, GlobalState.Instance.SelectedTask.InstallPath, managed);
        }

        public static bool UnRegisterComServer(string fileName, string folder, bool managed)
        {
            return HandleComServer(fileName, folder, managed, false, false);
        }

        /// <summary>Registers or unregisters a managed COM server of the install folder with the 64-bit RegAsm.</summary>
        public static bool HandleComServerRegistration_x64FrameWork(string fileName, bool register)
        {
            return HandleComServer(fileName, GlobalState.Instance.SelectedTask.InstallPath, true, register, true);
        }

        /// <summary>
        /// Managed servers go through RegAsm, native exe servers through /regserver, native dlls
        /// through regsvr32.
        /// </summary>
        private static bool HandleComServer(string fileName, string folder, bool managed, bool register, bool framework64)
        {
            string path = Path.Combine(folder ?? string.Empty, fileName);
            if (!File.Exists(path))
            {
                Logger.LogError("{0}: {1} does not exist.", register ? "RegisterComServer" : "UnRegisterComServer", path);
                return false;
            }
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (managed)
            {
                string regAsm = Path.Combine(windows, framework64 ? @"Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe" : @"Microsoft.NET\Framework\v4.0.30319\RegAsm.exe");
                return Run(regAsm, (register ? "/codebase \"" : "/unregister \"") + path + "\"");
            }
            if (Path.GetExtension(path).Equals(".exe", StringComparison.OrdinalIgnoreCase))
            {
                return Run(path, register ? "/regserver" : "/unregserver");
            }
            return Run(Path.Combine(Environment.SystemDirectory, "regsvr32.exe"), (register ? "/s \"" : "/u /s \"") + path + "\"");
        }

        private static bool Run(string program, string arguments)
        {
            if (!SystemUtility.IsWindows || !File.Exists(program))
            {
                Logger.LogError("Run: {0} is not available on this machine.", program);
                return false;
            }
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                Logger.LogInfo("Run: {0} {1} exited with {2}.", program, arguments, process.ExitCode);
                return process.ExitCode == 0;
            }
        }

        /// <summary>Shares the folder; with fullAccess everyone may also change what is in it.</summary>
        public static bool AddShareAndPermissions(string shareName, string description, string path, bool fullAccess)
        {
            try
            {
                uint result = ROOT.CIMV2.Win32.Share.Create(path, shareName, description);
                if (result != 0)
                {
                    Logger.LogError("AddShareAndPermissions: Sharing {0} as '{1}' returned {2}.", path, shareName, result);
                    return false;
                }
                if (fullAccess)
                {
                    FileSystemUtility.GiveFullControl(path, WindowsUserUtility.Everyone);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("AddShareAndPermissions: Could not share {0} as '{1}'.\n{2}", path, shareName, ex.Message);
                return false;
            }
        }

        /// <summary>Copies the log file into the archive folder under a name with the given prefix and the time.</summary>
        public static void ArchiveLogFile(string logFile, string archiveFolder, string prefix)
        {
            Directory.CreateDirectory(archiveFolder);
            string archived = Path.Combine(archiveFolder, $"{prefix} {DateTime.Now:yyyy-MM-dd HHmmss}.log");
            File.Copy(logFile, archived, true);
            Logger.LogInfo("ArchiveLogFile: {0} archived as {1}.", logFile, archived);
        }

        /// <summary>Copies the licence information file that the installation delivered into the data folder.</summary>
        public static StatusTypes CopyLicenseInfoFile(string source, string destination)
        {
            if (!File.Exists(source))
            {
                Logger.LogWarning("CopyLicenseInfoFile: {0} does not exist.", source);
                return StatusTypes.Warning;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                FileSystemUtility.RemoveReadOnly(destination);
                File.Copy(source, destination, true);
                Logger.LogInfo("CopyLicenseInfoFile: Copied {0} to {1}.", source, destination);
                return StatusTypes.OK;
            }
            catch (Exception ex)
            {
                Logger.LogError("CopyLicenseInfoFile: Could not copy {0} to {1}.\n{2}", source, destination, ex);
                return StatusTypes.Error;
            }
        }

        /// <summary>Reports too little memory as a common issue.</summary>
        public static void CheckMemoryRequirement()
        {
            ulong memory = TotalPhysicalMemory();
            Logger.LogInfo("CheckMemoryRequirement: {0} MB physical memory.", memory / (1024 * 1024));
            if (memory != 0 && memory < MinimumMemory)
            {
                GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.InsufficientMemory, 1));
            }
        }

        /// <summary>Windows Vista without a service pack is reported as a common issue.</summary>
        public static void CheckMissingServicePackOnVista()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform == PlatformID.Win32NT && os.Version.Major == 6 && os.Version.Minor == 0 && string.IsNullOrEmpty(os.ServicePack))
            {
                GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.MissingServicePack, 1));
            }
        }

        private static ulong TotalPhysicalMemory()
        {
            try
            {
                if (File.Exists("/proc/meminfo"))
                {
                    string line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
                    return ulong.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
                }
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    foreach (System.Management.ManagementBaseObject computer in searcher.Get())
                    {
                        return Convert.ToUInt64(computer["TotalPhysicalMemory"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("CheckMemoryRequirement: Physical memory unknown.\n{0}", ex.Message);
            }
            return 0;
        }
    }
}
