using System;
using MeltaFen.Data.SQLite;
using MeltaFen.Environment;
using MeltaFen.IO;

// Usage: dotnet run --project example -- <file>
string file = args[0];

// Keep the three newest timestamped backups of the file.
FileBackup.MultipleBackup(file, 3);

// Count the runs in an encrypted key-value store beside the file.
var store = new SimpleDatabase(file + ".db", "secret");
int runs = 0;
try { runs = store.GetIntValue("runs"); } catch (ApplicationException) { }
store.SetValue("runs", (runs + 1).ToString());

Console.WriteLine($"{file}: backed up, run {runs + 1}");
Console.WriteLine($"example {Info.AssemblyVersion} in {Info.GetDirectory()} on {Info.OSVersionString}");
