using Microsoft.Win32;

namespace Util.SystemUtil
{
    /// <summary>
    /// The SOFTWARE keys of the registry in the 32-bit view, where a 32-bit program's settings are
    /// also on 64-bit Windows. Windows only; elsewhere the registry calls throw.
    /// </summary>
    public static class SystemUtility
    {
        public static RegistryKey GetLocalMachineSoftwareKey32(bool writable)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE", writable);
        }

        public static RegistryKey GetCurrentUserSoftwareKey32(bool writable)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey("SOFTWARE", writable);
        }
    }
}
