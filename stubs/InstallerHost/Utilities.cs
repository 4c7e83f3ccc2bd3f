// Stand-in for the installer host's helpers (TeldaLin.Assist.Client.Utilities); each answers from this machine; see README, stubs/InstallerHost.
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using ROOT.CIMV2;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities
{
    public static class SystemUtility
    {
        /// <summary>HKLM\SOFTWARE in the 32-bit registry view, writable.</summary>
        public static RegistryKey GetLocalMachineSoftwareKey32()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey("SOFTWARE");
        }

        public static bool IsOs64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        internal static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }
    }

    public static class WindowsUserUtility
    {
        /// <summary>The group of all users, by its well-known SID so that it holds on every language.</summary>
        public static IdentityReference Everyone
        {
            get { return new SecurityIdentifier(WellKnownSidType.WorldSid, null); }
        }
    }

    public static class FileSystemUtility
    {
        /// <summary>The share with the given name on this machine, or null when there is none.</summary>
        public static Win32.Share FindShare(string name)
        {
            try
            {
                var shares = Win32.Share.GetInstances($"Name = '{name.Replace("'", "''")}'");
                return shares.Count > 0 ? shares[0] : null;
            }
            catch (Exception ex) when (ex is NotImplementedException || ex is PlatformNotSupportedException)
            {
                Logger.LogInfo("FindShare: This machine has no WMI share service; no share '{0}'.", name);
                return null;
            }
        }

        public static bool DeleteShare(string name)
        {
            try
            {
                Win32.Share share = FindShare(name);
                uint result = share == null ? 0 : share.Delete();
                if (result != 0)
                {
                    Logger.LogError("DeleteShare: Deleting share '{0}' returned {1}.", name, result);
                }
                return result == 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("DeleteShare: Exception deleting share '{0}'.\n{1}", name, ex);
                return false;
            }
        }

        public static bool DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    RemoveReadOnly(path);
                    File.Delete(path);
                    Logger.LogInfo("DeleteFile: Deleted {0}.", path);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("DeleteFile: Exception deleting {0}.\n{1}", path, ex);
                return false;
            }
        }

        public static void RemoveReadOnly(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// Gives the account full control of the folder and all below it. Where the file system has
        /// no access control lists, everyone gets read, write and search rights instead.
        /// </summary>
        public static void GiveFullControl(string path, IdentityReference account)
        {
            if (SystemUtility.IsWindows)
            {
                var folder = new DirectoryInfo(path);
                DirectorySecurity security = folder.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                folder.SetAccessControl(security);
                return;
            }

            using (Process chmod = Process.Start(new ProcessStartInfo("chmod", $"-R a+rwX \"{Path.GetFullPath(path)}\"") { UseShellExecute = false }))
            {
                chmod.WaitForExit();
                if (chmod.ExitCode != 0)
                {
                    throw new IOException($"chmod failed on {path} with exit code {chmod.ExitCode}.");
                }
            }
        }
    }

    public static class SqlServerUtility
    {
        private const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";

        public static bool LocalInstanceExists(string instanceName)
        {
            return InstanceId(instanceName) != null;
        }

        /// <summary>
        /// The default data folder of a SQL Server instance on this machine, given as "MACHINE" or
        /// "MACHINE\INSTANCE"; empty when the instance is not installed here.
        /// </summary>
        public static string DefaultDataDir(string server)
        {
            string instance = server.Contains(@"\") ? server.Substring(server.IndexOf('\\') + 1) : "MSSQLSERVER";
            string defaultData = InstanceValue(instance, "MSSQLServer", "DefaultData");
            if (!string.IsNullOrEmpty(defaultData))
            {
                return defaultData;
            }
            string dataRoot = InstanceValue(instance, "Setup", "SQLDataRoot");
            return string.IsNullOrEmpty(dataRoot) ? string.Empty : Path.Combine(dataRoot, "DATA");
        }

        /// <summary>Deletes the database backup files (*.bak) in the folder, and in its sub folders when asked.</summary>
        public static void SqlBackupDelete(string folder, bool includeSubFolders)
        {
            if (!Directory.Exists(folder))
            {
                Logger.LogInfo("SqlBackupDelete: The folder {0} does not exist.", folder);
                return;
            }
            int count = 0;
            foreach (string file in Directory.GetFiles(folder, "*.bak", includeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                FileSystemUtility.RemoveReadOnly(file);
                File.Delete(file);
                count++;
            }
            Logger.LogInfo("SqlBackupDelete: Deleted {0} backup files in {1}.", count, folder);
        }

        /// <summary>A value under the instance's own key, e.g. Setup\SQLBinRoot; null when missing.</summary>
        internal static string InstanceValue(string instanceName, string subKey, string valueName)
        {
            string id = InstanceId(instanceName);
            return id == null ? null : ReadString($@"{SqlServerKey}\{id}\{subKey}", valueName);
        }

        private static string InstanceId(string instanceName)
        {
            return ReadString(SqlServerKey + @"\Instance Names\SQL", instanceName);
        }

        private static string ReadString(string keyPath, string valueName)
        {
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    if (key?.GetValue(valueName) is string value)
                    {
                        return value;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>Windows Firewall rules through its COM policy object (HNetCfg.FwPolicy2).</summary>
    public static class WindowsFirewallUtility
    {
        public enum FwProtocol
        {
            TCP = 6,
            UDP = 17
        }

        public static bool RemovePortException(int port, FwProtocol protocol, string ruleName)
        {
            return RemoveRules(rule => rule.Name == ruleName && rule.Protocol == (int)protocol && rule.LocalPorts == port.ToString(),
                $"port {port}/{protocol} '{ruleName}'");
        }

        public static bool RemoveApplicationByFileName(string fileName)
        {
            return RemoveRules(rule => rule.ApplicationName is string app && string.Equals(Path.GetFileName(app), fileName, StringComparison.OrdinalIgnoreCase),
                $"application {fileName}");
        }

        /// <summary>Allows incoming traffic to the program.</summary>
        public static bool AddApplication(string ruleName, string programPath)
        {
            dynamic policy = Policy();
            if (policy == null)
            {
                return false;
            }
            dynamic rule = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            rule.Name = ruleName;
            rule.ApplicationName = programPath;
            rule.Action = 1; // allow
            rule.Direction = 1; // in
            rule.Enabled = true;
            rule.Profiles = 0x7FFFFFFF; // all
            policy.Rules.Add(rule);
            Logger.LogInfo("Firewall: Added rule '{0}' for {1}.", ruleName, programPath);
            return true;
        }

        private static bool RemoveRules(Func<dynamic, bool> match, string what)
        {
            dynamic policy = Policy();
            if (policy == null)
            {
                return false;
            }
            var names = new System.Collections.Generic.List<string>();
            foreach (dynamic rule in policy.Rules)
            {
                if (match(rule))
                {
                    names.Add((string)rule.Name);
                }
            }
            names.ForEach(name => policy.Rules.Remove(name));
            Logger.LogInfo("Firewall: Removed {0} rules for {1}.", names.Count, what);
            return true;
        }

        private static object Policy()
        {
            Type policyType = SystemUtility.IsWindows ? Type.GetTypeFromProgID("HNetCfg.FwPolicy2") : null;
            if (policyType == null)
            {
                Logger.LogWarning("Firewall: This machine has no Windows Firewall.");
                return null;
            }
            return Activator.CreateInstance(policyType);
        }
    }
}
