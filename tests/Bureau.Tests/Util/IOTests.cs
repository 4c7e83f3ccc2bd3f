/*
 * Checks the INI reader and the directory helpers against real files in a throwaway folder under
 * the system temp path. xUnit makes a new instance for each test, so the constructor gives every
 * test its own empty folder, and Dispose deletes it with everything in it. The INI tests write a
 * file with a repeated key, a comment line, a non-numeric value and two sections, then query it.
 * The directory test chains create, copy, rename and remove on one tree, so each step depends on
 * the one before.
 */
using System;
using System.IO;
using Util.IO;
using Xunit;

namespace Bureau.Tests.UtilTests
{
    public class IOTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without dashes, which keeps the folder name
        /// unique for each test instance.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "BureauUtilTests_" + Guid.NewGuid().ToString("N"));

        public IOTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // The check avoids an exception when a test has already removed the folder; Delete
            // with true also removes what is inside.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        // How the start wizard reads the settings files of the bureau's other programs.
        [Fact]
        public void IniReaderLooksUpSectionAndKeyWithoutCase()
        {
            string file = Path.Combine(root, "Program.ini");
            File.WriteAllText(file,
                "[Main]\r\n" +
                "DataPath=C:\\Data\r\n" +
                "; a comment=ignored\r\n" +
                "Count=12\r\n" +
                "Bad=twelve\r\n" +
                "DataPath=second\r\n" +
                "[Other]\r\n" +
                "DataPath=D:\\Other\r\n");

            INIFileReader reader = new INIFileReader(file);

            Assert.True(reader.IsLoaded);
            // Section and key match regardless of case. DataPath appears twice in [Main] and the
            // first value, C:\Data, is the one returned. The same key in [Other] is kept apart
            // from it.
            Assert.Equal("C:\\Data", reader.GetProfileString("MAIN", "datapath"));
            Assert.Equal("D:\\Other", reader.GetProfileString("Other", "DataPath"));
            Assert.Equal(12, reader.GetProfileInt("Main", "Count"));
            // "twelve" cannot be read as an integer, so the answer is null rather than zero or an
            // exception.
            Assert.Null(reader.GetProfileInt("Main", "Bad"));
            Assert.Equal(7, reader.GetProfileInt("Main", "Missing", 7));
            // A line starting with ';' is a comment, so "; a comment" never becomes a key and the
            // default comes back.
            Assert.Equal("def", reader.GetProfileString("Main", "; a comment", "def"));
        }

        [Fact]
        public void IniReaderWithoutFileGivesTheDefaults()
        {
            INIFileReader reader = new INIFileReader(Path.Combine(root, "missing.ini"));

            // A missing file does not make the constructor throw; it only leaves IsLoaded false.
            Assert.False(reader.IsLoaded);
            Assert.Equal("def", reader.GetProfileString("Main", "DataPath", "def"));
            // Without a default, a missing string comes back as the empty string, while a missing
            // integer comes back as null.
            Assert.Equal(string.Empty, reader.GetProfileString("Main", "DataPath"));
            Assert.Null(reader.GetProfileInt("Main", "Count"));
        }

        // How the customer folders are created, copied and removed.
        [Fact]
        public void DirectoryIsCreatedOnceCopiedAndRemoved()
        {
            string dir = Path.Combine(root, "Kund", "2024");
            bool created;
            // One call makes both Kund and 2024, returns the full path and sets the out flag
            // because the folder was new.
            Assert.Equal(new DirectoryInfo(dir).FullName, DirectoryUtil.CreateDirectoryIfNotExists(dir, out created));
            Assert.True(created);
            DirectoryUtil.CreateDirectoryIfNotExists(dir, out created);
            Assert.False(created);
            Assert.True(DirectoryUtil.IsEmpty(dir));

            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "x");
            // The read-only flag makes the later copy and removal deal with a file that cannot
            // simply be overwritten or deleted.
            File.SetAttributes(file, FileAttributes.ReadOnly);
            Assert.False(DirectoryUtil.IsEmpty(dir));

            string copy = Path.Combine(root, "Kopia");
            // The target folder Kopia does not exist yet; the copy creates it and copies the
            // file's content.
            Assert.True(DirectoryUtil.CopyFilesInDirectory(dir, copy));
            Assert.Equal("x", File.ReadAllText(Path.Combine(copy, "a.txt")));

            Assert.True(DirectoryUtil.RenameDirectory(copy, Path.Combine(root, "Kopia2")));
            // Moving Kopia2 under Kund\2024 is answered with false rather than an exception.
            Assert.False(DirectoryUtil.RenameDirectory(Path.Combine(root, "Kopia2"), Path.Combine(dir, "Kopia2")));

            // The whole Kund tree goes, including the read-only a.txt inside it.
            Assert.True(DirectoryUtil.RemoveDirectoriesAndFiles(Path.Combine(root, "Kund")));
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void RemoveFileClearsReadOnlyAndCountsAMissingFileAsDone()
        {
            string file = Path.Combine(root, "b.txt");
            File.WriteAllText(file, "x");
            File.SetAttributes(file, FileAttributes.ReadOnly);

            // The read-only flag is cleared first, so the delete succeeds.
            Assert.True(DirectoryUtil.RemoveFile(file));
            Assert.False(File.Exists(file));
            // A file that is already gone counts as removed, but a blank path is answered with
            // false.
            Assert.True(DirectoryUtil.RemoveFile(file));
            Assert.False(DirectoryUtil.RemoveFile("  "));
        }

        [Theory]
        [InlineData("Rapport 2024.pdf", "Rapport 2024.pdf")]
        [InlineData("a/b\\c", "a_b_c")]
        [InlineData("  ", "_")]
        [InlineData(" .. ", "_.._")]
        public void MakeValidFileNameReplacesWhatCannotBeAName(string name, string expected)
        {
            // Slashes become underscores. An all-blank name becomes a single underscore, and the
            // spaces around ".." become one underscore on each side.
            Assert.Equal(expected, DirectoryUtil.MakeValidFileName(name));
        }

        [Theory]
        [InlineData("Kund 1", true)]
        [InlineData(".config", false)]
        [InlineData("", false)]
        [InlineData("a/b", false)]
        public void IsValidFileNameRejectsEmptyLeadingDotAndSeparators(string name, bool expected)
        {
            // File and directory names follow the same rules: an empty name, a leading dot and a
            // path separator each make the name invalid.
            Assert.Equal(expected, DirectoryUtil.IsValidFileName(name));
            Assert.Equal(expected, DirectoryUtil.IsValidDirectoryName(name));
        }
    }
}
