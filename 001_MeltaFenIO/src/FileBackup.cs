using System;
using System.IO;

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
            string time = DateTime.Now.ToString("yyMMddHHmmss");
            File.Copy(filePath, filePath + "." + time + ".bak", true);
        }
        public static void MultipleBackup(string filePath, int maxBackupNum)
        {
            DirectoryInfo info = new DirectoryInfo(filePath);
            BackupWithTime(filePath);
            FileInfo[] files = info.Parent.GetFiles( Path.GetFileName(filePath) + ".*.bak");
            while (files.Length > maxBackupNum)
            {
                files[0].Delete();
                files = info.Parent.GetFiles(Path.GetFileName(filePath) + ".*.bak");
            }
        }
    }
}
