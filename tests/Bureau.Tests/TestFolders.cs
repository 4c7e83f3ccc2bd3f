using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Bureau.Tests
{
    /// <summary>
    /// The program writes its trace log under the user's application data: during the tests that
    /// is a temp folder (XDG_CONFIG_HOME), removed when the test run ends.
    /// </summary>
    internal static class TestFolders
    {
        [ModuleInitializer]
        internal static void RedirectApplicationData()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BureauTests_config_" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            };
        }
    }
}
