/*
 * Copies a file to backup names in its own folder. Each backup is either a fixed ".bak" copy or a
 * copy stamped with the local time. A rotation makes a new stamped copy, then deletes the oldest
 * stamped copies until at most maxBackupNum remain.
 */
using System;
using System.IO;
using System.Linq;

namespace MeltaFen.IO
{
    public class FileBackup
    {
        public static void SimpleBackup(string filePath, bool overwrite)
        {
            File.Copy(filePath, filePath+".bak", overwrite);
        }
        public static void BackupWithTime(string filePath)
        {
            // The stamp only goes down to the second, so two calls in the same second give the
            // same name, and the later copy overwrites the earlier one.
            string time = DateTime.Now.ToString("yyMMddHHmmss");
            File.Copy(filePath, filePath + "." + time + ".bak", true);
        }
        public static void MultipleBackup(string filePath, int maxBackupNum)
        {
            // The path is wrapped as a DirectoryInfo only so that Parent gives the folder that
            // holds the file.
            DirectoryInfo info = new DirectoryInfo(filePath);
            BackupWithTime(filePath);
            FileInfo[] files = info.Parent.GetFiles( Path.GetFileName(filePath) + ".*.bak");
            // With maxBackupNum 0, this loop deletes every stamped backup, including the one just
            // made.
            while (files.Length > maxBackupNum)
            {
                // The yyMMddHHmmss stamp sorts by time, so the least name is the oldest backup.
                files.MinBy(f => f.Name, StringComparer.Ordinal).Delete();
                files = info.Parent.GetFiles(Path.GetFileName(filePath) + ".*.bak");
            }
        }
    }
}
