/*
 * Drives the Outlook add-in through OutlookRun: start Bureau, select mails, click the add-in's
 * button, then inspect Bureau's drop folder. Each selected mail should become a .msg file, and
 * CorrInfo.dat should describe it in one Mail element made of named MailCol values, which Col and
 * Mails read back. The tests also require leftover drop-folder files to be replaced and the
 * toolbar button to follow the add-in's load and unload. Each case creates and disposes its own
 * OutlookRun inside the "Outlook" collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Addins.Tests.Outlook
{
    /// <summary>The add-in's job: the selected mails go into Bureau's drop folder, described in CorrInfo.dat.</summary>
    [Collection("Outlook")]
    public class CopyToBureauTests
    {
        private static string Col(XElement mail, string name)
        {
            // Single fails the test when a mail has no column with that name, or more than one.
            return mail.Elements("MailCol").Single(c => (string)c.Attribute("Name") == name).Value;
        }

        /// <summary>Read from a stream: XDocument.Load takes a path for a URI and turns its backslashes.</summary>
        private static XElement Mails()
        {
            using (var file = File.OpenRead(Path.Combine(OutlookRun.DropDir, "CorrInfo.dat")))
            {
                // The file is opened as a stream so XDocument.Load never treats the Windows path
                // as a URI.
                return XDocument.Load(file).Root.Element("Mails");
            }
        }

        [Fact]
        public void EachSelectedMailIsSavedAsMsgAndDescribedInCorrInfo()
        {
            using (var run = new OutlookRun())
            {
                run.StartBureau();
                var received = new DateTime(2026, 3, 14, 9, 30, 15);
                run.Select("Offert", "Här är offerten för bokslutet.", received);
                // A selected item that is not a mail is expected to be skipped, leaving two Mail
                // entries rather than three.
                run.Outlook.ActiveExplorer().AddToSelection(new object());   // not a mail: skipped
                run.Select("Offert", "Tack!", received.AddDays(1));

                run.Click();

                Assert.Empty(run.Messages);
                Assert.False(File.Exists(Path.Combine(OutlookRun.DropDir, "CorrInfo.da_")));
                var mails = Mails().Elements("Mail").ToList();
                Assert.Equal(2, mails.Count);
                Assert.Equal("Här är offerten för bokslutet.", Col(mails[0], "Body"));
                // Dates are stored as the DateTime tick count in decimal text.
                Assert.Equal(received.Ticks.ToString(), Col(mails[0], "Date"));
                Assert.Equal(received.AddDays(1).Ticks.ToString(), Col(mails[1], "Date"));
                Assert.Equal("anna@example.com", Col(mails[0], "SenderEmailAddress"));
                Assert.Equal("byran@example.com", Col(mails[0], "Receiver"));

                // Same subject twice: the second file gets _1, and each file holds its own mail.
                Assert.Equal(new[] { "CorrInfo.dat", "Offert.msg", "Offert_1.msg" }, Directory.GetFiles(OutlookRun.DropDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
                // FileName holds a full path, since the files are opened directly. Only the name
                // part is compared against the .msg names.
                string first = Col(mails[0], "FileName"), second = Col(mails[1], "FileName");
                Assert.Equal("Offert.msg", Path.GetFileName(first));
                Assert.Equal("Offert_1.msg", Path.GetFileName(second));
                Assert.Contains("Här är offerten", File.ReadAllText(first));
                Assert.Contains("Tack!", File.ReadAllText(second));
            }
        }

        [Fact]
        public void ALeftoverCopyIsReplaced()
        {
            using (var run = new OutlookRun())
            {
                run.StartBureau();
                File.WriteAllText(Path.Combine(OutlookRun.DropDir, "CorrInfo.dat"), "<old/>");
                // The leftover .MSG uses upper case, so the check below shows old mail files are
                // cleared whatever the case of their extension.
                File.WriteAllText(Path.Combine(OutlookRun.DropDir, "Gammalt.MSG"), "old");
                run.Select("Ny", "Ny text", DateTime.Now);

                run.Click();

                // Ordinal sorting makes the comparison independent of the order Directory.GetFiles
                // returns.
                Assert.Equal(new[] { "CorrInfo.dat", "Ny.msg" }, Directory.GetFiles(OutlookRun.DropDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
                Assert.Equal("Ny", Col(Mails().Element("Mail"), "Subject"));
            }
        }

        [Fact]
        public void TheButtonComesAndGoesWithTheAddIn()
        {
            using (var run = new OutlookRun())
            {
                // After Shutdown the standard bar has no buttons left.
                run.AddIn.Shutdown();
                Assert.Equal(0, run.StandardBar.Count);

                run.AddIn.Connect = true;   // loaded after Outlook's start
                // Index 1 is the first button, as Office command bar collections start at 1.
                Assert.Equal(OutlookRun.ButtonCaption, run.StandardBar[1].Caption);

                run.AddIn.Connect = false;  // unloaded by the user
                Assert.Equal(0, run.StandardBar.Count);
            }
        }
    }
}
