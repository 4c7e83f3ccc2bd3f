/*
 * Checks that each refusal of the add-in's copy button shows exactly one message box and writes
 * nothing new to the drop folder. Each test opens a fresh OutlookRun and sets up one condition:
 * how many processes taken for Bureau are running, what is selected, a locked CorrInfo.dat, or an
 * earlier click. It then clicks the button and reads the texts that the run's timer collected. The
 * tests sit in the Outlook collection, which is not run in parallel, because every run uses the
 * same static drop folder.
 */
using System;
using System.IO;
using Xunit;

namespace Addins.Tests.Outlook
{
    /// <summary>The checks before the add-in writes: each refuses with a message and leaves the drop folder alone.</summary>
    [Collection("Outlook")]
    public class RefusedCopyTests
    {
        [Theory]
        [InlineData(0, "Du måste starta Galbemex Byråstöd")]
        [InlineData(2, "Galbemex Byråstöd får bara vara startad en gång")]
        public void BureauMustRunOnce(int bureaus, string message)
        {
            using (var run = new OutlookRun())
            {
                // With 0 no process is taken for Bureau and with 2 two are, and each case has its
                // own refusal text.
                for (int i = 0; i < bureaus; i++)
                {
                    run.StartBureau();
                }
                run.Select("Offert", "Text", DateTime.Now);

                run.Click();

                // The box is modal on this thread, so the run's timer has read and closed it
                // before Click returns; Single also fails if more than one box appeared.
                Assert.StartsWith(message, Assert.Single(run.Messages));
                Assert.Empty(Directory.GetFiles(OutlookRun.DropDir));
            }
        }

        [Fact]
        public void NothingSelected()
        {
            using (var run = new OutlookRun())
            {
                // With neither a selection nor Bureau running, the selection refusal is the one
                // shown.
                run.Click();

                Assert.StartsWith("Markera ett eller flera", Assert.Single(run.Messages));
                Assert.Empty(Directory.GetFiles(OutlookRun.DropDir));
            }
        }

        [Fact]
        public void AnImportStillHoldsCorrInfo()
        {
            using (var run = new OutlookRun())
            {
                run.StartBureau();
                string corrInfo = Path.Combine(OutlookRun.DropDir, "CorrInfo.dat");
                File.WriteAllText(corrInfo, "<being imported/>");
                run.Select("Offert", "Text", DateTime.Now);

                // Bureau reads the file with FileShare.None while its dialog is open.
                using (new FileStream(corrInfo, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // The FileShare.None lock is held for the whole click.
                    run.Click();
                }

                Assert.StartsWith("Import av korrespondens pågår", Assert.Single(run.Messages));
                Assert.Equal(new[] { corrInfo }, Directory.GetFiles(OutlookRun.DropDir));
                Assert.Equal("<being imported/>", File.ReadAllText(corrInfo));
            }
        }

        [Fact]
        public void AClickWithinTheDebounceTimeIsRefused()
        {
            using (var run = new OutlookRun())
            {
                run.StartBureau();
                run.Select("Första", "Text", DateTime.Now);
                run.Click();
                run.Outlook.ActiveExplorer().ClearSelection();
                run.Select("Andra", "Text", DateTime.Now);

                run.Click();

                // Single covers both clicks, so the first one went through without a box and only
                // the second was refused.
                Assert.StartsWith("En tidigare förfrågan", Assert.Single(run.Messages));
                Assert.False(File.Exists(Path.Combine(OutlookRun.DropDir, "Andra.msg")));
            }
        }
    }
}
