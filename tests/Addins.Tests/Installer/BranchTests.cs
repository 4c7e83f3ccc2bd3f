/*
 * Checks the rules the installer tasks rest on by arranging registry values, files or global state
 * through InstallerTestBase and then calling one helper directly, without running a whole task,
 * except for the last case. Registry cases write into the Bureau key that the base constructor has
 * emptied. Path cases point App Paths at the per-test install folder. Issue cases read what the
 * helpers add to GlobalState.Instance through IssueCodes. Since every case shares the registry and
 * the static global state, each one relies on the base class resetting both before it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TeldaLin.Assist.Addon.Bureau;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using Xunit;

namespace Addins.Tests.Installer
{
    /// <summary>The rules the tasks rest on: the installed type, paths, issues and the configuration block.</summary>
    public class BranchTests : InstallerTestBase
    {
        /// <summary>
        /// The installed type needs both values. "Server" with Share 1 gives WithDatabase, "Server"
        /// with 0 gives WithDatabaseNoShare, and "Klient" with 1 gives WithoutDatabase. A missing
        /// value, any other ServerInstall text, or Share stored as the string "1" gives Unknown, so
        /// the kind of registry value counts, not only its text.
        /// </summary>
        [Theory]
        [InlineData("Server", 1, InstalledType.WithDatabase)]
        [InlineData("Server", 0, InstalledType.WithDatabaseNoShare)]
        [InlineData("Klient", 1, InstalledType.WithoutDatabase)]
        [InlineData("Klient", null, InstalledType.Unknown)]
        [InlineData(null, 1, InstalledType.Unknown)]
        [InlineData("Standalone", 1, InstalledType.Unknown)]
        [InlineData("Server", "1", InstalledType.Unknown)]
        public void InstalledType_IsReadFromServerInstallAndShare(string serverInstall, object share, InstalledType expected)
        {
            // A null argument leaves the value unset, so the key stays as empty as the base
            // constructor left it.
            if (serverInstall != null) BureauKey.SetValue("ServerInstall", serverInstall);
            // share is an object so that an int writes a DWORD value and a string writes a string
            // value, and the "1" case can show that only the DWORD form is read.
            if (share != null) BureauKey.SetValue("Share", share);

            Assert.Equal(expected, RegistryHelper.GetInstalledType());
        }

        /// <summary>
        /// Only the text "0" turns checkouts off. Any other text, even "no", turns them on, and a
        /// missing value gives null rather than a default.
        /// </summary>
        [Theory]
        [InlineData("0", false)]
        [InlineData("no", true)]
        [InlineData(null, null)]
        public void UseCheckOuts_IsOnForAnythingButZero(string value, bool? expected)
        {
            if (value != null) BureauKey.SetValue("UseCheckOuts", value);

            Assert.Equal(expected, RegistryHelper.GetUseCheckOuts());
        }

        [Fact]
        public void Paths_FollowTheInstallFolderAndTheServerInBureauExeConfig()
        {
            // The App Paths value keeps an unexpanded %ADDINS_TEST_ROOT% reference, so the
            // expected results require GetInstallPath to expand it. The variable therefore has to
            // be set before any path is read.
            Environment.SetEnvironmentVariable("ADDINS_TEST_ROOT", Root);
            AppPaths.SetValue("Path", "%ADDINS_TEST_ROOT%/install");
            WriteFile("Bureau.exe.config", ConfigWithServerInstance(@"SRV\BYRA"));
            GlobalState.Instance.SelectedTask = new InstallTask();

            // Although the value was written with a forward slash and no trailing separator, the
            // install path is expected to end with a backslash, and the client setup folder is
            // built on it.
            Assert.Equal(InstallDir + @"\", RegistryHelper.GetInstallPath());
            Assert.Equal(InstallDir + @"\Client Setup\", PathHelper.ClientInstallPath);
            // The server name in both UNC paths is the DatabaseServerInstance text before its
            // backslash: "SRV\BYRA" gives \\SRV, followed by the BureauClientSetup and BureauData
            // shares.
            Assert.Equal(@"\\SRV\BureauClientSetup\ServerSupportFile.vae", PathHelper.ServerSupportFileUNCPath);
            Assert.Equal(@"\\SRV\BureauData\", PathHelper.ServerClientDataUNCPath);

            // Once the App Paths value is gone, ClientInstallPath yields an empty string instead
            // of failing.
            AppPaths.DeleteValue("Path");
            Assert.Equal(string.Empty, PathHelper.ClientInstallPath);
        }

        [Fact]
        public void Issue_GetsSeverityIdTextsAndDetailsFromItsType()
        {
            var details = new List<string> { "Tidigare databasmapp: C:\\MSDE", "Ny databasmapp: D:\\SQL" };

            // The type alone fixes the severity and the title. The number passed (1 here, 14
            // below) is the occurrence, which IssueCodes later shows after the type name.
            BaseIssue moved = IssueFactory.CreateIssue(IssueType.WarningMovedSqlDataRoot, 1, details);
            BaseIssue error = IssueFactory.CreateIssue(IssueType.UnexplainedError, 14);

            Assert.Equal(IssueSeverity.Recommendation, moved.Severity);
            Assert.Equal("Databasmappen har flyttats", moved.Title);
            Assert.Equal(details, moved.DetailsList);
            Assert.Equal(IssueSeverity.Critical, error.Severity);
            Assert.Equal("21-3-14", error.GetIdText());
            // An issue created without details still has a list, just an empty one.
            Assert.Empty(error.DetailsList);
        }

        /// <summary>
        /// A recommendation-level issue lets RemoveBlock delete ConfigurationRequired and return
        /// true. A critical issue keeps the value and makes it return false.
        /// </summary>
        [Theory]
        [InlineData(IssueType.WarningMovedSqlDataRoot, true)]
        [InlineData(IssueType.UnexplainedError, false)]
        public void Block_IsRemovedOnlyWithoutCriticalIssues(IssueType found, bool unblocked)
        {
            BureauKey.SetValue("ConfigurationRequired", "6.2");
            GlobalState.Instance.Results.Issues.Add(IssueFactory.CreateIssue(found, 1));

            Assert.Equal(unblocked, CommonTaskFunctions.RemoveBlock());
            // The block counts as removed only when the registry value is gone, not just when the
            // call reports success.
            Assert.Equal(unblocked, BureauKey.GetValue("ConfigurationRequired") == null);
        }

        [Fact]
        public void Block_ThatCannotBeRemovedIsAnIssue()
        {
            // With no ConfigurationRequired value at all, removing the block is a failure rather
            // than a no-op, and it records UnexplainedError occurrence 1.
            Assert.False(CommonTaskFunctions.RemoveBlock());
            Assert.Equal(new[] { "UnexplainedError-1" }, IssueCodes);
        }

        /// <summary>
        /// For both types the config names the local SQL instance as this machine's name plus the
        /// registered instance. CheckUnc follows the type, and only a server also gets a copy in
        /// Client Setup.
        /// </summary>
        [Theory]
        [InlineData(InstalledType.Server, "True")]
        [InlineData(InstalledType.Standalone, "False")]
        public void ConfigFile_OfAServerNamesTheLocalInstance(InstalledType type, string checkUnc)
        {
            // This registers exactly one local instance under the 32-bit HKLM view, the same view
            // the base class clears.
            SystemUtility.GetLocalMachineSoftwareKey32().CreateSubKey(SqlInstancesKeyPath).SetValue("GALBEMEX", "MSSQL10.GALBEMEX");
            // Without this folder there would be nowhere to place the server's copy of the config.
            Directory.CreateDirectory(Path.Combine(InstallDir, "Client Setup"));
            GlobalState.Instance.SelectedTask = new InstallTask();

            Assert.True(CommonTaskFunctions.WriteConfigFile(type));

            string config = File.ReadAllText(Path.Combine(InstallDir, "Bureau.exe.config"));
            Assert.Contains($@"<add key=""MiriVia.DatabaseServerInstance"" value=""{Environment.MachineName}\GALBEMEX""/>", config);
            Assert.Contains($@"<add key=""MiriVia.CheckUnc"" value=""{checkUnc}""/>", config);
            Assert.Equal(type == InstalledType.Server, File.Exists(Path.Combine(InstallDir, "Client Setup", "Bureau.exe.config")));
        }

        /// <summary>
        /// In upgrade mode an existing config is left byte for byte and the call succeeds. Without
        /// the file, a Client write fails and adds no file: occurrence 3 when checkouts are on but
        /// no local instance exists, occurrence 4 when they are off and the server's copy is
        /// missing.
        /// </summary>
        [Fact]
        public void ConfigFile_IsKeptOnUpgradeAndRefusedWithoutWhatTheClientNeeds()
        {
            GlobalState.Instance.SelectedTask = new InstallTask();
            GlobalState.Instance.LoadingMode = LoadingModes.Upgrade;
            string existing = WriteFile("Bureau.exe.config", ConfigWithServerInstance("OLD"));
            Assert.True(CommonTaskFunctions.WriteConfigFile(InstalledType.Standalone));
            Assert.Equal(ConfigWithServerInstance("OLD"), File.ReadAllText(existing));

            // With the file gone there is nothing to keep, so the following Client calls must
            // produce the config themselves.
            File.Delete(existing);
            BureauKey.SetValue("UseCheckOuts", "1");
            Assert.False(CommonTaskFunctions.WriteConfigFile(InstalledType.Client)); // checkouts, but no local instance
            BureauKey.SetValue("UseCheckOuts", "0");
            Assert.False(CommonTaskFunctions.WriteConfigFile(InstalledType.Client)); // no Original\Server\Bureau.exe.config
            Assert.Equal(new[] { "ConfigFileOtherError-3", "ConfigFileOtherError-4" }, IssueCodes);
            Assert.False(File.Exists(existing));
        }

        [Fact]
        public void DataFolder_IsTheSharedOneWhenGivenAndNeedsASwedishInstall()
        {
            // The registered ClientDataPath loses to the folder passed by ref. Only the shared
            // folder is created and stored as BaseDataPath.
            BureauKey.SetValue("ClientDataPath", Path.Combine(Root, "registered"));
            string shared = Path.Combine(Root, "shared");

            // Country 47 is refused with UnspecifiedWarning-1. 46, the value SetInstalled writes
            // as InstalledCountry, passes.
            Assert.False(CommonTaskFunctions.ConfigureFileSystem(InstalledType.Server, 47, ref shared));
            Assert.Equal(new[] { "UnspecifiedWarning-1" }, IssueCodes);

            Assert.True(CommonTaskFunctions.ConfigureFileSystem(InstalledType.Server, 46, ref shared));
            Assert.True(Directory.Exists(shared));
            Assert.Equal(shared, RegistryHelper.BaseDataPath);
            Assert.False(Directory.Exists(Path.Combine(Root, "registered")));
        }

        [Fact]
        public void MovedDataRoot_OfAClientWithoutCheckOutsIsDroppedSilently()
        {
            // For a Client without checkouts, the leftover OldMsdeSqlDataRoot value is deleted
            // without adding any issue.
            BureauKey.SetValue("OldMsdeSqlDataRoot", @"C:\MSDE\Data");
            BureauKey.SetValue("UseCheckOuts", "0");

            InstallTask.CheckMovedSqlDataRoot(InstalledType.Client);

            Assert.Null(BureauKey.GetValue("OldMsdeSqlDataRoot"));
            Assert.Empty(Issues);
        }

        [Fact]
        public void XSqlInstall_SkipsDatabaseAndNetwork()
        {
            // Server with Share 0 is the WithDatabaseNoShare type. The XSQL value under App Paths
            // then makes InstallTask skip its database and network sections.
            SetInstalled("Server", 0);
            AppPaths.SetValue("XSQL", 1);

            InstallTask task = Run<InstallTask>();

            // Sections are keyed by their localized titles, which Gui reads from the same
            // resources the task uses.
            Assert.Equal(StatusTypes.SkippedOnFailure, task.Sections[Gui("SectionDatabase")]);
            Assert.Equal(StatusTypes.SkippedOnFailure, task.Sections[Gui("SectionNetwork")]);
        }
    }
}
