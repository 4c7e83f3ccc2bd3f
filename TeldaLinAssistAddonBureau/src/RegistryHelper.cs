/*
 * Reads, writes and deletes values in the product's own registry subkey under the local-machine
 * software key from SystemUtility, and also probes the App Paths entry and COM registrations in
 * HKEY_CLASSES_ROOT. The class keeps no fields: each member opens its keys afresh, so calls share
 * no state and can come in any order. Exceptions are caught, logged through Logger and turned into
 * a fallback result such as 0, an empty string, null, false or Unknown, except that the COM probe
 * answers true on error. OpenBureauSubKey creates the product subkey when it is absent, and
 * DeleteBureauValue and CheckShouldDatabaseBackupRun go through it, so they can create that key as
 * a side effect.
 */
using Microsoft.Win32;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Utilities.Misc;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Addon.Bureau
{
    /// <summary>
    /// Handles all direct (non-BRANELIA.Utilities) interaction with the Registry.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Gets the registry value HKLM\SOFTWARE\RenvaFen\Galbemex Bureau\InstalledCountry
        /// </summary>
        public static int InstalledCountry
        {
            get
            {
                // Stays 0 when the subkey or value is missing or the read fails; only a missing
                // value is logged, while a missing subkey falls through silently.
                int installedCountry = 0; // Default

                try
                {
                    var key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(@"RenvaFen\Galbemex Bureau");
                    if (key != null)
                    {
                        var value = key.GetValue("InstalledCountry");
                        if (value == null)
                        {
                            Logger.LogError($"Failed to retrieve InstalledCountry because the registry value HKLM\\SOFTWARE\\RenvaFen\\Galbemex Bureau\\InstalledCountry is missing.");
                        }
                        else
                        {
                            // A direct unbox needs a DWORD value: a string value such as "46"
                            // throws InvalidCastException, which the catch below logs, so the
                            // property returns 0.
                            installedCountry = (int)value;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogError($"Exception while getting the InstalledCountry registry key.\n{ex}");
                }

                return installedCountry;
            }
        }

        /// <summary>
        /// Gets and sets the registry value HKLM\SOFTWARE\RenvaFen\Galbemex Bureau\ClientDataPath
        /// </summary>
        public static string BaseDataPath
        {
            get
            {
                // Callers get an empty string, never null, when the subkey or value is missing or
                // the read fails.
                string baseDataPath = string.Empty; // Default.

                try
                {
                    var key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(@"RenvaFen\Galbemex Bureau");
                    if (key != null)
                    {
                        var value = key.GetValue("ClientDataPath");
                        if (value == null)
                        {
                            Logger.LogError($"Failed to retrieve ClientDataPath because the registry value HKLM\\SOFTWARE\\RenvaFen\\Galbemex Bureau\\ClientDataPath is missing.");
                        }
                        else
                        {
                            // The cast throws for a non-string value such as a DWORD; the catch
                            // then logs it and the empty default is returned.
                            baseDataPath = (string)value;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogError($"Exception while getting the ClientDataPath registry key.\n{ex}");
                }

                return baseDataPath;
            }
            set
            {
                try
                {
                    // The second argument opens the subkey for writing, which needs write access
                    // to HKLM; a refusal throws and is only logged, so the setter never reports
                    // failure to its caller.
                    var key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(@"RenvaFen\Galbemex Bureau", true);
                    // If the subkey does not exist, nothing is written and nothing is logged;
                    // unlike OpenBureauSubKey, this setter never creates it.
                    if (key != null)
                    {
                        // A null value makes SetValue throw ArgumentNullException, which lands in
                        // the catch below.
                        key.SetValue("ClientDataPath", value);
                        Logger.LogInfo("Registryhelper.BaseDataPath: Updated ClientDataPath to value '{0}'", value);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogError($"Exception while setting the ClientDataPath registry key.\n{ex}");
                }
            }
        }

        /// <summary>
        /// Gets the installed variant. For Galbemex Bureau this is always 1.
        /// </summary>
        public static int InstalledVariant
        {
            get { return 1; } // Constant for Galbemex Bureau
        }

        /// <summary>
        /// Reports None when GetConfigurationData returns null and Unknown for any non-empty
        /// upgrade data; the data's content is not parsed, so no specific version is returned here.
        /// </summary>
        public static UpgradableVersion UpgradingFrom()
        {
            UpgradableVersion result = UpgradableVersion.None;

            // Query registry for upgrade data:
            var configurationData = GetConfigurationData();
            if (!string.IsNullOrEmpty(configurationData))
            {
                result = UpgradableVersion.Unknown;
            }

            return result;
        }

        public static string GetConfigurationData()
        {
            // null is the single "nothing to configure" result: a missing subkey, a missing value,
            // an empty string and a failed read all end as null, so callers need only one check.
            string configurationData = null;

            try
            {
                var key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(@"RenvaFen\Galbemex Bureau");
                if (key != null)
                {
                    // The cast throws for a non-string value such as a DWORD; the catch then logs
                    // it and configurationData stays null.
                    configurationData = (string)key.GetValue("ConfigurationRequired");
                    if (configurationData == null)
                    {
                        Logger.Log("ConfigurationRequired registry value does not exist.");
                    }
                    else if (configurationData == string.Empty)
                    {
                        configurationData = null;
                        Logger.Log("ConfigurationRequired registry value discovered without upgrade data.");
                    }
                    else
                    {
                        Logger.Log($"ConfigurationRequired registry value discovered with upgrade data '{configurationData}'.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogError($"Exception while querying ConfigurationRequired registry value.\n{ex}");
            }

            return configurationData;
        }

        /// <summary>
        /// Returns the install folder with environment variables expanded and ending in a
        /// backslash, or an empty string when the App Paths subkey or its Path value is missing or
        /// the read throws.
        /// </summary>
        public static string GetInstallPath()
        {
            try
            {
                var key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(@"Microsoft\Windows\CurrentVersion\App Paths\Bureau.exe");
                if (key != null)
                {
                    string installPath = (string)key.GetValue("Path");
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        // Example: a stored %ProgramFiles%\Bureau becomes the expanded folder path
                        // and then gets a trailing backslash below, so callers can append file
                        // names directly.
                        installPath = System.Environment.ExpandEnvironmentVariables(installPath);

                        if (!installPath.EndsWith(@"\"))
                        {
                            installPath = installPath + @"\";
                        }
                    }
                    else
                    {
                        Logger.LogError(@"GetInstallPath: Path to install directory missing in registry (HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Bureau.exe\Path).");
                        installPath = string.Empty;
                    }
                    // Returned from inside the try; the branch for a missing or empty Path reaches
                    // this return with an empty string.
                    return installPath;
                }
                else
                {
                    Logger.LogError(@"GetInstallPath: Unable to open subkey Microsoft\Windows\CurrentVersion\App Paths\Bureau.exe\");
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogError($"GetInstallPath: Exception while querying Path registry value.\n{ex}");
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns true whenever the subkey opens for writing, even if ConfigurationRequired was
        /// already absent, because DeleteValue is told not to throw on a missing value; false only
        /// when the subkey is missing or an exception occurs.
        /// </summary>
        public static bool RemoveConfiguration()
        {
            bool retval = false;
            try
            {
                var key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(@"RenvaFen\Galbemex Bureau", true);
                if (key != null)
                {
                    key.DeleteValue("ConfigurationRequired", false);
                    retval = true;
                }
                else
                {
                    Logger.LogError(@"Failed to remove value 'ConfigurationRequired' because key 'SOFTWARE\RenvaFen\Galbemex Bureau' doesn't exist.");
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogError($@"Exception removing remove value 'ConfigurationRequired' from key 'SOFTWARE\RenvaFen\Galbemex Bureau'.\n{ex}");
            }

            return retval;
        }

        /// <summary>
        /// Checks whether <paramref name="progId"/> is registered with a CLSID that exists under
        /// <c>CLSID</c> in <c>HKEY_CLASSES_ROOT</c> of the given registry <paramref name="view"/>.
        /// </summary>
        /// <remarks>
        /// Both folders must be present for the COM class to be usable; a dangling ProgID is
        /// reported as unregistered. Any error while probing is treated as registered after logging.
        /// </remarks>
        public static bool IsComClassRegistered(string progId, RegistryView view)
        {
            try
            {
                // Opening ClassesRoot with an explicit view lets callers check the 32-bit and
                // 64-bit registrations separately.
                using (var classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view))
                using (var progIdKey = classesRoot.OpenSubKey(progId + @"\CLSID"))
                {
                    // progIdKey is null when the ProgID has no CLSID subkey, and the as-cast
                    // yields null for a non-string default value, so both cases reach the
                    // unregistered branch.
                    string clsid = progIdKey?.GetValue(string.Empty) as string;
                    if (string.IsNullOrEmpty(clsid))
                    {
                        Logger.LogInfo($"IsComClassRegistered: {progId} has no CLSID in the {view} view.");
                        return false;
                    }

                    // CLSIDs live in the same registry view as the ProgID.
                    using (var clsidKey = classesRoot.OpenSubKey(@"CLSID\" + clsid))
                    {
                        Logger.LogInfo($"IsComClassRegistered: {progId} {clsid} is {(clsidKey == null ? "not " : string.Empty)}registered in the {view} view.");
                        // The using blocks dispose the base key, the ProgID key and this CLSID key
                        // on every return path, including the early false above.
                        return clsidKey != null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"IsComClassRegistered: Exception checking {progId} in the {view} view.\n{ex}");
                return true; // Fail open.
            }
        }

        /// <summary>
        /// Maps ServerInstall and Share to a type: Server with Share 0 gives WithDatabaseNoShare,
        /// Server with any other Share gives WithDatabase, Klient gives WithoutDatabase; any other
        /// value, a missing value or a failed read leaves Unknown.
        /// </summary>
        public static InstalledType GetInstalledType()
        {
            InstalledType installedType = InstalledType.Unknown;  // Assume unknown until proven otherwise.
            try
            {
                var key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(@"RenvaFen\Galbemex Bureau");
                if (key != null)
                {
                    string serverInstall = (string)key.GetValue("ServerInstall");
                    // The nullable cast handles a DWORD and gives null when the value is absent; a
                    // string Share value throws, and the catch leaves the result Unknown.
                    int? share = (int?)key.GetValue("Share");

                    if (string.IsNullOrEmpty(serverInstall))
                    {
                        Logger.LogError("ServerInstall registry key is missing.");
                    }
                    else if (share == null)
                    {
                        // Share is checked before ServerInstall is matched, so even a Klient
                        // install is Unknown when Share is missing.
                        Logger.LogError("Share registry key is missing.");
                    }
                    else if (serverInstall == "Server")
                    {
                        // Content of the registry key can be 0 or 1.
                        if (share == 0)
                        {
                            installedType = InstalledType.WithDatabaseNoShare;
                        }
                        else
                        {
                            installedType = InstalledType.WithDatabase;
                        }
                    }
                    else if (serverInstall == "Klient")
                    {
                        installedType = InstalledType.WithoutDatabase;

                    }
                    else
                    {
                        // Also reached for differently cased text such as "server", since the ==
                        // comparisons above are exact and case-sensitive.
                        Logger.LogError($"Illegal value for the ServerInstall registry key ({serverInstall}).");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogError($"Exception while retrieving the ServerInstall and Share registry keys.\n{ex}");
            }

            return installedType;
        }

        /// <summary>
        /// Returns any value type as text through Convert.ToString, so a DWORD 1 becomes "1"; a
        /// missing subkey, a missing value or an exception all give an empty string, so callers
        /// cannot tell a stored empty string from absence.
        /// </summary>
        public static string GetLocalMachineSoftwareRegistryString(string subKey, string valueName)
        {
            try
            {
                var key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(subKey);
                if (key != null)
                {
                    var value = key.GetValue(valueName);
                    if (value != null)
                    {
                        return System.Convert.ToString(value);
                    }
                    else
                    {
                        Logger.LogWarning($"GetLocalMachineSoftwareRegistryString: Registry value does not exist {SystemUtility.GetLocalMachineSoftwareKey32().ToString()}\\{subKey}, value: {valueName}.");
                    }
                }
                else
                {
                    Logger.LogWarning($"GetLocalMachineSoftwareRegistryString: Unable to open subkey {SystemUtility.GetLocalMachineSoftwareKey32().ToString()}\\{subKey}.");
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"GetLocalMachineSoftwareRegistryString: Exception while querying registry value {SystemUtility.GetLocalMachineSoftwareKey32().ToString()}\\{subKey}.\\nException: {ex}");
            }

            return string.Empty;
        }

        /// <summary>
        /// Three-state result: null when UseCheckOuts is missing, empty or unreadable, false only
        /// for the text "0", and true for anything else, so "1", "no" or a DWORD 5 all mean true,
        /// while a DWORD 0 converts to "0" and means false.
        /// </summary>
        public static bool? GetUseCheckOuts()
        {
            try
            {
                var value = GetLocalMachineSoftwareRegistryString(@"RenvaFen\Galbemex Bureau", "UseCheckOuts");
                if (value == string.Empty)
                {
                    Logger.LogInfo("GetUseCheckOuts: Registry value UseCheckOuts was empty or did not exist.");
                    return null;
                }
                return value != "0";
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"GetUseCheckOuts: Exception while getting registry value UseCheckOuts.\\nException: {ex}");
            }

            return null;
        }

        /// <summary>
        /// Read-only variant of the overload below, so it also creates the subkey when it is
        /// missing.
        /// </summary>
        public static RegistryKey OpenBureauSubKey()
        {
            return OpenBureauSubKey(false);
        }

        /// <summary>
        /// Creates the product subkey when it is absent, then opens it again with the requested
        /// access; the returned key belongs to the caller, and null means creating or opening
        /// threw.
        /// </summary>
        public static RegistryKey OpenBureauSubKey(bool writable)
        {
            try
            {
                RegistryKey baseKey = SystemUtility.GetLocalMachineSoftwareKey32();

                string subKeyPath = @"RenvaFen\Galbemex Bureau";

                // Creating the subkey needs write access to HKLM even when writable is false, so a
                // read-only caller can still reach the catch on a machine where the key does not
                // exist yet.
                if (baseKey.OpenSubKey(subKeyPath) == null)
                {
                    baseKey.CreateSubKey(subKeyPath);
                }

                return baseKey.OpenSubKey(subKeyPath, writable);
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"OpenBureauSubKey: Exception during open or create {@"HKEY_LOCAL_MACHINE\SOFTWARE\RenvaFen\Galbemex Bureau\"}.\nException: {ex}");
            }
            return null;
        }

        public static void DeleteBureauValue(string valueName)
        {
            try
            {
                // Opened writable because DeleteValue needs write access; this also creates the
                // subkey when it is absent.
                RegistryKey bureauSubKey = OpenBureauSubKey(true);
                // Deleting only a value that is present keeps the info log limited to actual
                // deletions.
                if (bureauSubKey != null && bureauSubKey.GetValue(valueName) != null)
                {
                    bureauSubKey.DeleteValue(valueName, false);
                    Logger.LogInfo($"DeleteBureauValue: Deleted registry value '{valueName}'.");
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"DeleteBureauValue: Unexpected exception (this is not a severe error): {ex.ToString()}");
            }
        }

        /// <summary>
        /// The backup runs unless NoDatabaseBackupFlag exists: its presence with any value, even 0,
        /// disables the backup; a subkey that cannot be opened means run, while an exception means
        /// do not run.
        /// </summary>
        public static bool CheckShouldDatabaseBackupRun()
        {
            try
            {
                // Opening may create the key as a side effect; reading the flag needs only
                // read access.
                RegistryKey root = OpenBureauSubKey(false);
                if (root != null)
                {
                    if (root.GetValue("NoDatabaseBackupFlag") != null)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.LogError(string.Format("CheckShouldDatabaseBackupRun Exception: {0}", ex.ToString()));
                return false;
            }
        }
    }
}
