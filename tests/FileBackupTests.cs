/*
 * Checks the backup helpers against a fresh temporary folder that holds one file, notes.txt,
 * containing "new". xUnit builds a new instance for each test, so every test gets its own folder,
 * and Dispose deletes that folder with everything in it. Backups are found by name: a ".bak"
 * suffix, with a twelve-digit yyMMddHHmmss stamp before it for timed copies.
 */
using System;
using System.IO;
using MeltaFen.IO;
using Xunit;

namespace MeltaFen.Tests
{
    public class FileBackupTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("meltafen").FullName;
        private readonly string file;

        public FileBackupTests()
        {
            file = Path.Combine(dir, "notes.txt");
            File.WriteAllText(file, "new");
        }

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void SimpleBackup_ReplacesBakOnlyWhenOverwriting()
        {
            File.WriteAllText(file + ".bak", "old");
            // With overwrite off, an existing .bak makes the call throw, and the next assert shows
            // the old copy is left as it was.
            Assert.Throws<IOException>(() => FileBackup.SimpleBackup(file, false));
            Assert.Equal("old", File.ReadAllText(file + ".bak"));

            FileBackup.SimpleBackup(file, true);
            Assert.Equal("new", File.ReadAllText(file + ".bak"));
        }

        [Fact]
        public void BackupWithTime_NamesCopyByTimeOfCall()
        {
            // The clock can pass a second boundary during the call, so the stamp may match the
            // time either before or after it.
            DateTime before = DateTime.Now;
            FileBackup.BackupWithTime(file);
            DateTime after = DateTime.Now;

            string copy = Assert.Single(Directory.GetFiles(dir, "notes.txt.*.bak"));
            Assert.Equal("new", File.ReadAllText(copy));
            // Splitting "notes.txt.<stamp>.bak" on dots gives "notes", "txt", the stamp and "bak",
            // so index 2 is the stamp.
            string stamp = Path.GetFileName(copy).Split('.')[2];
            Assert.Contains(stamp, new[] { before.ToString("yyMMddHHmmss"), after.ToString("yyMMddHHmmss") });
        }

        [Fact]
        public void MultipleBackup_DeletesOldestUntilMaxRemain()
        {
            // Six old stamps plus the new copy make seven files, and keeping three means the four
            // oldest go. yyMMddHHmmss puts the larger units first, so ordinal string order is time
            // order.
            string[] stamps = { "200101000000", "231111111111", "241231235959", "250101000000", "250101000001", "250301120000" };
            foreach (string stamp in stamps)
                File.WriteAllText(file + "." + stamp + ".bak", stamp);

            FileBackup.MultipleBackup(file, 3);

            string[] left = Array.ConvertAll(Directory.GetFiles(dir, "notes.txt.*.bak"), Path.GetFileName);
            Array.Sort(left, StringComparer.Ordinal);
            // After the ordinal sort, the two surviving old stamps come first, and the third entry
            // must be the fresh copy.
            Assert.Equal(new[] { "notes.txt.250101000001.bak", "notes.txt.250301120000.bak" }, left[..2]);
            Assert.Equal(3, left.Length);
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, left[2])));
        }
    }
}
