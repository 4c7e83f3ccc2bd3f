/*
 * Gives every installer test its own environment and resets it afterwards. A static constructor
 * sends Mono's registry to a temp folder before any key is touched. Each instance then creates a
 * unique temp Root with an install folder, deletes the three registry trees the installer reads,
 * registers the install folder under App Paths and replaces GlobalState.Instance, and Dispose
 * undoes the registry, environment and folder changes. Between those points, tests seed values
 * through BureauKey, AppPaths and SetInstalled, run a task with Run, and read its issues back
 * through Issues and IssueCodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using Microsoft.Win32;
using TeldaLin.Assist.Addon.Bureau;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using Xunit;

namespace Addins.Tests.Installer
{
    /// <summary>
    /// Parallel runs are disabled because these tests share the registry, environment variables and
    /// the static GlobalState.Instance, and concurrent tests would overwrite one another's state.
    /// </summary>
    [CollectionDefinition("Installer", DisableParallelization = true)]
    public class InstallerCollection
    {
    }

    /// <summary>
    /// Does the installer host's part for one test: a fresh global state, a logger, an install
    /// folder registered under App Paths and an empty Bureau registry key.
    /// </summary>
    [Collection("Installer")]
    public abstract class InstallerTestBase : IDisposable
    {
        protected const string BureauKeyPath = @"RenvaFen\Galbemex Bureau";
        protected const string AppPathsKeyPath = @"Microsoft\Windows\CurrentVersion\App Paths\Bureau.exe";
        protected const string SqlInstancesKeyPath = @"Microsoft\Microsoft SQL Server\Instance Names\SQL";

        /// <summary>
        /// A new GUID per instance gives every test, which xUnit constructs separately, its own
        /// folder.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "AddinsTests-" + Guid.NewGuid().ToString("N"));
        protected readonly string InstallDir;
        protected readonly StringWriter Log = new StringWriter();

        static InstallerTestBase()
        {
            // Mono keeps HKLM in a folder: a temp one, so the tests neither read nor change the machine's.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "AddinsTests-registry"));
        }

        protected InstallerTestBase()
        {
            InstallDir = Path.Combine(Root, "install");
            Directory.CreateDirectory(InstallDir);
            // The trace log goes under the application data: Root's, not the user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
            // Clearing before seeding removes anything a test that failed before its Dispose may
            // have left behind.
            ClearRegistry();
            AppPaths.SetValue("Path", InstallDir);
            // A fresh GlobalState drops the issues, selected task and loading mode of the previous
            // test.
            GlobalState.Instance = new GlobalState();
            // The logger is not stored; it is built on Log, the writer whose text the backup test
            // reads back.
            new Logger(Log);
        }

        public void Dispose()
        {
            ClearRegistry();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            // The recursive delete removes the install folder and every file a test wrote under
            // Root.
            Directory.Delete(Root, true);
        }

        protected static RegistryKey BureauKey
        {
            // CreateSubKey opens the key or creates it, so reads and writes work right after
            // ClearRegistry.
            get { return SystemUtility.GetLocalMachineSoftwareKey32().CreateSubKey(BureauKeyPath); }
        }

        protected static RegistryKey AppPaths
        {
            get { return SystemUtility.GetLocalMachineSoftwareKey32().CreateSubKey(AppPathsKeyPath); }
        }

        /// <summary>What the installation writes for a server ("Server") or client ("Klient") install in Sweden.</summary>
        protected static void SetInstalled(string serverInstall, int share)
        {
            BureauKey.SetValue("ServerInstall", serverInstall);
            BureauKey.SetValue("Share", share);
            BureauKey.SetValue("InstalledCountry", 46);
        }

        /// <summary>
        /// The task is made the selected task before prepare runs, so prepare can change the same
        /// state the task will see. Perform then runs with a second logger on the same Log.
        /// </summary>
        protected T Run<T>(Action<GlobalState> prepare = null) where T : BaseTask, new()
        {
            var task = new T();
            GlobalState.Instance.SelectedTask = task;
            prepare?.Invoke(GlobalState.Instance);
            task.Perform(new Logger(Log), GlobalState.Instance);
            return task;
        }

        protected static List<BaseIssue> Issues
        {
            get { return GlobalState.Instance.Results.Issues.Cast<BaseIssue>().ToList(); }
        }

        /// <summary>The issues as "type-occurrence", e.g. "UnexplainedError-15", leaving out the host's common issues.</summary>
        protected static string[] IssueCodes
        {
            // Issues from other products are dropped. SubIDs[0] is read without a check, so every
            // Bureau issue is expected to carry at least one sub id.
            get { return Issues.Where(i => i.ProductId == IssueProductId.BUREAU_ID).Select(i => $"{(IssueType)i.Id}-{i.SubIDs[0]}").ToArray(); }
        }

        protected static string Gui(string name)
        {
            // The titles come from the add-in assembly's GUI resources, so a test can index
            // Sections by the same text the task writes.
            return new ResourceManager("TeldaLin.Assist.Addon.Bureau.GUI", typeof(InstallTask).Assembly).GetString(name);
        }

        protected string WriteFile(string relativePath, string text)
        {
            // relativePath may use forward slashes, and missing parent folders are created. The
            // full path is returned for later reads or deletes.
            string path = Path.Combine(InstallDir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        protected static string ConfigWithServerInstance(string instance)
        {
            // A minimal config with a single appSettings entry, used both to seed files and as the
            // exact text the upgrade case compares against.
            return "<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration><appSettings>"
                + $"<add key=\"MiriVia.DatabaseServerInstance\" value=\"{instance}\"/></appSettings></configuration>";
        }

        private static void ClearRegistry()
        {
            RegistryKey software = SystemUtility.GetLocalMachineSoftwareKey32();
            // Passing false makes a tree that is already missing no error, so clearing works on a
            // fresh registry too.
            software.DeleteSubKeyTree(BureauKeyPath, false);
            software.DeleteSubKeyTree(AppPathsKeyPath, false);
            software.DeleteSubKeyTree(SqlInstancesKeyPath, false);
        }
    }
}
