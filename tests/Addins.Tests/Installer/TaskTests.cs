using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TeldaLin.Assist.Addon.Bureau;
using TeldaLin.Assist.Core;
using Xunit;

namespace Addins.Tests.Installer
{
    /// <summary>Each task as the host runs it: what it writes to the registry and the file system, and what it reports.</summary>
    public class TaskTests : InstallerTestBase
    {
        [Fact]
        public void Install_OnServer_CreatesTheDataFolderAndFilesAndReportsWhatThisMachineLacks()
        {
            SetInstalled("Server", 1);
            string dataDir = Path.Combine(Root, "data");
            BureauKey.SetValue("ClientDataPath", dataDir);
            BureauKey.SetValue("ConfigurationRequired", "6.2");
            BureauKey.SetValue("ConfigurationInProgress", "1");
            BureauKey.SetValue("OldMsdeSqlDataRoot", @"C:\MSDE\Data");
            string exe = Path.Combine(InstallDir, "Bureau.exe");
            // Any executable with version info will do as Bureau.exe. The expected Version.ini
            // uses its product major, minor and build parts plus the file private part.
            File.Copy(typeof(object).Assembly.Location, exe);
            Directory.CreateDirectory(Path.Combine(InstallDir, "Client Setup"));
            // This source file is expected to end up as CommonData\AppData.ini under the data
            // folder.
            WriteFile("Original/Appdata/AppData.ini", "[AppData]");

            InstallTask task = Run<InstallTask>();

            Assert.True(Directory.Exists(dataDir));
            Assert.Equal("[AppData]", File.ReadAllText(Path.Combine(dataDir, "CommonData", "AppData.ini")));
            FileVersionInfo vi = FileVersionInfo.GetVersionInfo(exe);
            // Line endings are normalized before comparing, so only the content of the text
            // counts.
            Assert.Equal($"[Version]\nVersion={vi.ProductMajorPart}.{vi.ProductMinorPart}.{vi.ProductBuildPart}.{vi.FilePrivatePart}",
                File.ReadAllText(Path.Combine(InstallDir, "Client Setup", "Version.ini")).Replace("\r\n", "\n").Trim());
            // No SQL Server instance, share service or RegAsm here: no Bureau.exe.config, no shares.
            Assert.False(File.Exists(Path.Combine(InstallDir, "Bureau.exe.config")));
            // These are compared in order, so the task is expected to report shares, then the
            // config file, then the moved data root.
            Assert.Equal(new[] { "ClientShareNotCreatedWarning-4", "BaseDataShareNotCreatedError-1", "ConfigFileOtherError-1", "WarningMovedSqlDataRoot-1" }, IssueCodes);
            Assert.Equal(StatusTypes.Error, task.Sections[Gui("SectionDatabase")]);
            Assert.Equal(StatusTypes.Error, task.Sections[Gui("SectionCOMServer")]);
            Assert.Equal(StatusTypes.Error, task.Sections[Gui("SectionFile")]);
            // Finishing configuration still succeeds, and clears ConfigurationInProgress, while
            // earlier sections have failed.
            Assert.Equal(StatusTypes.OK, task.Sections[Gui("SectionFinishConfiguration")]);
            Assert.Null(BureauKey.GetValue("ConfigurationInProgress"));
            Assert.Null(BureauKey.GetValue("OldMsdeSqlDataRoot"));
            Assert.Equal("6.2", BureauKey.GetValue("ConfigurationRequired")); // still blocked by the critical issues
            // The summary is expected as exactly one control holding one child. Its text names the
            // client setup share on this machine and ends with the data folder.
            string summary = GlobalState.Instance.Results.SummaryControls.Single().Controls.Cast<Control>().Single().Text;
            Assert.Contains($@"\\{Environment.MachineName}\BureauClientSetup\", summary);
            Assert.EndsWith(dataDir + @"\", summary);
            Assert.False(GlobalState.Instance.Results.ShowFinishLabel);
        }

        [Fact]
        public void Repair_OnClient_WritesBureauExeConfigFromTheServersCopyAndUnblocks()
        {
            SetInstalled("Klient", 0);
            BureauKey.SetValue("UseCheckOuts", "0");
            BureauKey.SetValue("ConfigurationRequired", "6.2");
            BureauKey.SetValue("OldMsdeSqlDataRoot", @"C:\MSDE\Data");
            // The client takes its server instance from the server's original config, without the
            // local instance or CheckUnc keys that a server install would add.
            WriteFile("Original/Server/Bureau.exe.config", ConfigWithServerInstance(@"SRV\BYRA"));

            RepairTask task = Run<RepairTask>();

            string config = File.ReadAllText(Path.Combine(InstallDir, "Bureau.exe.config"));
            Assert.Contains(@"<add key=""MiriVia.DatabaseServerInstance"" value=""SRV\BYRA""/>", config);
            Assert.DoesNotContain("MiriVia.LocalDatabaseInstanceName", config);
            Assert.DoesNotContain("MiriVia.CheckUnc", config);
            Assert.Empty(IssueCodes);
            // The database section is skipped on a client, yet the file section and the block
            // removal still succeed.
            Assert.Equal(StatusTypes.SkippedOnFailure, task.Sections[Gui("SectionDatabase")]);
            Assert.Equal(StatusTypes.OK, task.Sections[Gui("SectionFile")]);
            Assert.Null(BureauKey.GetValue("ConfigurationRequired"));
            Assert.NotNull(BureauKey.GetValue("OldMsdeSqlDataRoot")); // only Install reports a moved data root
        }

        [Fact]
        public void Modify_IsNotImplementedAndSaysSo()
        {
            ModifyTask task = Run<ModifyTask>();

            // Modify adds exactly one issue, UnexplainedError occurrence 15, at critical severity.
            Assert.Equal(new[] { "UnexplainedError-15" }, IssueCodes);
            Assert.Equal(IssueSeverity.Critical, Issues.Single().Severity);
            Assert.Equal(StatusTypes.Error, task.Sections[Gui("SectionBaseTest")]);
        }

        /// <summary>
        /// An upgrade from "012.3" is accepted without issues, while "x12.3" adds UnexplainedError
        /// occurrence 4.
        /// </summary>
        [Theory]
        [InlineData("012.3", new string[0])]
        [InlineData("x12.3", new[] { "UnexplainedError-4" })]
        public void PreInstall_ChecksTheVersionUpgradedFrom(string upgradeFrom, string[] expected)
        {
            // The upgrade details are set through prepare, after the task is selected but before
            // Perform reads them.
            Run<PreInstallTask>(state =>
            {
                state.LoadingMode = LoadingModes.Upgrade;
                state.UpgradeFrom = upgradeFrom;
            });

            Assert.Equal(expected, IssueCodes);
        }

        [Fact]
        public void PreUninstall_OnServer_DeletesTheConfigAndSupportFiles()
        {
            SetInstalled("Server", 1);
            File.Copy(typeof(object).Assembly.Location, Path.Combine(InstallDir, "Bureau.exe"));
            // Each of these paths must be gone after the run, including the copies under Client
            // Setup.
            string[] files =
            {
                WriteFile("Bureau.exe.config", ConfigWithServerInstance("SRV")),
                WriteFile("Client Setup/Bureau.exe.config", ConfigWithServerInstance("SRV")),
                WriteFile("Client Setup/Version.ini", "[Version]"),
                WriteFile("Client Setup/ServerSupportFile.vae", "support"),
            };

            PreUninstallTask task = Run<PreUninstallTask>();

            Assert.All(files, f => Assert.False(File.Exists(f), f));
            Assert.Empty(IssueCodes);
            Assert.Equal(StatusTypes.Warning, task.Sections[Gui("SectionCOMServer")]); // no RegAsm here
            Assert.Equal(StatusTypes.Success, task.Sections[Gui("SectionFile")]);
        }

        [Fact]
        public void SqlBackupDelete_DeletesTheBackupFiles()
        {
            // The task names its backup folder itself; a first run tells it through the host's log.
            Run<SQLBackupDeleteTask>();
            // Either log line from the first run names the folder. Both alternatives capture it in
            // the group f, so one read covers a missing folder and an existing one.
            string folder = System.Text.RegularExpressions.Regex.Match(Log.ToString(), @"SqlBackupDelete: (The folder (?<f>.+) does not exist|Deleted \d+ backup files in (?<f>.+))\.").Groups["f"].Value;
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), folder);
            // Remembering whether the folder already existed lets the cleanup remove it only if
            // this test created it.
            bool existed = Directory.Exists(folder);
            Directory.CreateDirectory(folder);
            // A GUID name keeps the test file from colliding with real backups in that shared
            // folder.
            string backup = Path.Combine(folder, "AddinsTests-" + Guid.NewGuid().ToString("N") + ".bak");
            File.WriteAllText(backup, "backup");
            try
            {
                SQLBackupDeleteTask task = Run<SQLBackupDeleteTask>();

                Assert.False(File.Exists(backup));
                Assert.Empty(IssueCodes);
                Assert.Equal(StatusTypes.Done, task.Sections[Gui("SectionSqlBackupDelete")]);
            }
            finally
            {
                // File.Delete does not fail when the file is already gone, which is the expected
                // case after a passing run.
                File.Delete(backup);
                if (!existed)
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
