/*
 * Checks three file helpers: date strings for file names, replacement of characters a file name
 * cannot hold, and deletion of files older than a number of days. The deletion test works in a
 * private temporary folder that is always removed afterwards.
 */
using System;
using System.IO;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    public class FileToolTests
    {
        [Fact]
        public void FilenameDatesWithAndWithoutTime()
        {
            var dt = new DateTime(2024, 3, 1, 4, 5, 6);
            // The first separator goes between the date parts and the second between the time
            // parts, and an underscore joins date and time; the last argument decides whether the
            // time is written at all.
            Assert.Equal("2024-03-01_04.05.06", FileTool.GetFilenameUsableDate(dt, "-", ".", true));
            Assert.Equal("20240301", FileTool.GetFilenameUsableDate(dt, "", "", false));
            // With no arguments the current date is expected, with no separators and no time.
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), FileTool.GetFilenameUsableDate());
        }

        [Fact]
        public void MakeValidFilenameReplacesSpecialCharsUmlautsAndCuts()
        {
            // Each special character becomes one underscore, ä becomes a and ß becomes s, and the
            // dot of the extension stays.
            Assert.Equal("a_b_c__a______s.txt", FileTool.MakeValidFilename("a/b:c*?ä\"<>|'!ß.txt"));
            Assert.Equal("a_b_c", FileTool.MakeValidFilename("a/b:c*?ä", 5));
            Assert.Equal("AOU", FileTool.MakeValidFilename("Ä:Ö\\Ü", 10, ""));
            // Only characters matching the pattern survive, so the dot is replaced too. A limit of
            // 10 cuts off the extension, and a limit of 0 leaves the length uncut.
            Assert.Equal("Gr__e_2024", FileTool.MakeValidFilenameExtended("Grüße 2024!.txt", 10, "_", "[a-zA-Z0-9]"));
            Assert.Equal("Gr--e-2024--txt", FileTool.MakeValidFilenameExtended("Grüße 2024!.txt", 0, "-", "[a-zA-Z0-9]"));
        }

        [Fact]
        public void DeleteFilesOlderThanKeepsNewerFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "telteto-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string alt = Path.Combine(dir, "alt.txt"), neu = Path.Combine(dir, "neu.txt");
                File.WriteAllText(alt, "a");
                File.WriteAllText(neu, "n");
                // Mono on Linux reports the older of change and write time as creation time.
                File.SetLastWriteTime(alt, DateTime.Now.AddDays(-5));

                FileTool.DeleteFilesOlderThan(dir, 3);
                Assert.False(File.Exists(alt));
                Assert.True(File.Exists(neu));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
