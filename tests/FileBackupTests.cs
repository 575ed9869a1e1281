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
            Assert.Throws<IOException>(() => FileBackup.SimpleBackup(file, false));
            Assert.Equal("old", File.ReadAllText(file + ".bak"));

            FileBackup.SimpleBackup(file, true);
            Assert.Equal("new", File.ReadAllText(file + ".bak"));
        }

        [Fact]
        public void BackupWithTime_NamesCopyByTimeOfCall()
        {
            DateTime before = DateTime.Now;
            FileBackup.BackupWithTime(file);
            DateTime after = DateTime.Now;

            string copy = Assert.Single(Directory.GetFiles(dir, "notes.txt.*.bak"));
            Assert.Equal("new", File.ReadAllText(copy));
            string stamp = Path.GetFileName(copy).Split('.')[2];
            Assert.Contains(stamp, new[] { before.ToString("yyMMddHHmmss"), after.ToString("yyMMddHHmmss") });
        }
    }
}
