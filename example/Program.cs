using System;
using MyLibrary;

// Usage: dotnet run --project example -- <log file> <folder>
LogFileManager logFileManager = new LogFileManager();
Console.WriteLine($"Unique errors: {logFileManager.CountUniqueErrors(args[0])}");
Console.WriteLine($"Duplicated errors: {logFileManager.CountDuplicatedErrors(args[0])}");

// Files between 1 and 10 KB under the folder
foreach (string file in logFileManager.SearchLogsPerSize(args[1], 1, 10))
{
    Console.WriteLine(file);
}
