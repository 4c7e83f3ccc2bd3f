/*
 * Checks the static Trace log, which writes to a file named after Trace.ApplicationName in the
 * folder given by GetTraceFileDirectory. Trace state is static, so these tests are placed in a
 * collection that turns off parallel runs. Each test sets a unique application name so it writes
 * its own log file. Dispose restores the name and the condition and deletes that file.
 * TrimOldEntries is tested on hand-written logs whose sessions begin with "=====" and an "App
 * started" line that carries a year.
 */
using System;
using System.IO;
using Util.Diagnostics;
using Xunit;

namespace Bureau.Tests.UtilTests
{
    /// <summary>
    /// DisableParallelization stops other collections from running at the same time as these tests,
    /// which share Trace's static settings.
    /// </summary>
    [CollectionDefinition("Trace log", DisableParallelization = true)]
    public class TraceLogCollection
    {
    }

    // The program's log: one file per application name, the database password kept out of it.
    [Collection("Trace log")]
    public class TraceTests : IDisposable
    {
        /// <summary>
        /// These initialisers run before the constructor changes the name, so the values from
        /// before the test are kept.
        /// </summary>
        private readonly string savedName = Trace.ApplicationName;
        private readonly string savedCondition = Trace.TraceCondition;
        private readonly string logFile;

        public TraceTests()
        {
            Trace.ApplicationName = "BureauTests_" + Guid.NewGuid().ToString("N");
            logFile = Path.Combine(Trace.GetTraceFileDirectory(), Trace.ApplicationName + ".log");
        }

        public void Dispose()
        {
            Trace.ApplicationName = savedName;
            Trace.TraceCondition = savedCondition;
            File.Delete(logFile);
        }

        [Fact]
        public void WriteAppendsTimestampedLinesWithoutTheNoLogStrings()
        {
            string secret = "Secret" + Guid.NewGuid().ToString("N");
            Trace.AddNoLogString(secret);

            Trace.Write("Login with " + secret + " done");
            Trace.ExceptionWrite("at save", new InvalidOperationException("outer", new ArgumentException("inner")));

            string log = File.ReadAllText(logFile);
            // The secret is cut out of the line, which leaves two spaces where it stood; the line
            // follows a space after the timestamp and ends with CRLF.
            Assert.Contains(" Login with  done\r\n", log);
            Assert.DoesNotContain(secret, log);
            Assert.Contains("Exception at save:", log);
            // The inner exception is logged with its type and message under the outer one.
            Assert.Contains("Inner ex: System.ArgumentException: inner", log);
        }

        [Fact]
        public void ConditionalTraceWritesOnlyForAListedCondition()
        {
            // With TraceAll off, only the names in the ';'-separated condition count. "sql"
            // matches Sql regardless of case, but "sq" is only part of a name and is not written.
            Trace.TraceAll = false;
            Trace.TraceCondition = "COMSERVER;Sql";

            Trace.ConditionalTrace("sql", "listed");
            Trace.ConditionalTrace("sq", "part of a name");

            string log = File.ReadAllText(logFile);
            Assert.Contains("listed", log);
            Assert.DoesNotContain("part of a name", log);
        }

        [Fact]
        public void TrimOldEntriesDropsSessionsOlderThanFourYears()
        {
            // An entry from five years ago is past the four-year limit, and one from last year is
            // kept.
            int old = DateTime.Now.Year - 5;
            int recent = DateTime.Now.Year - 1;
            File.WriteAllText(logFile,
                "\r\n\r\n=====\r\n10:00 App started 1 januari " + old + " 10:00, version: 1\r\nold entry\r\n" +
                "\r\n\r\n=====\r\n10:00 App started 1 januari " + recent + " 10:00, version: 2\r\nrecent entry\r\n");

            Trace.TrimOldEntries();

            string log = File.ReadAllText(logFile);
            Assert.DoesNotContain("old entry", log);
            // After trimming, the file starts at the recent session's header with the leading
            // blank lines gone, and a Swedish note naming the cut-off year, four years back, is
            // added.
            Assert.StartsWith("=====\r\n10:00 App started 1 januari " + recent, log);
            Assert.Contains("recent entry", log);
            Assert.Contains("Loggen har kapats. Poster från före " + (DateTime.Now.Year - 4), log);
        }

        [Fact]
        public void TrimOldEntriesKeepsALogThatStartsRecent()
        {
            string content = "=====\r\n10:00 App started 1 januari " + DateTime.Now.Year + " 10:00, version: 1\r\nentry\r\n";
            File.WriteAllText(logFile, content);

            Trace.TrimOldEntries();

            // When the first session is already recent, the file is left exactly as it was.
            Assert.Equal(content, File.ReadAllText(logFile));
        }
    }
}
