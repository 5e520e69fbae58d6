using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Linq;

namespace MyLibrary
{
    /// <summary>
    /// Stateless helper over log files: the period methods work on fixed folders under the system
    /// drive root, the search methods on a caller-given folder, and every scan includes subfolders.
    /// </summary>
    public class LogFileManager
    {
        // Method to count unique errors in a log file
        public int CountUniqueErrors(string filePath)
        {
            // Reads the whole file at once, so a missing file throws and memory use grows with
            // file size.
            string[] lines = File.ReadAllLines(filePath);
            HashSet<string> uniqueErrors = new HashSet<string>();

            foreach (string line in lines)
            {
                // The match is case-sensitive, so a line with "Error:" is not counted; only text
                // after the first "ERROR:" in a line is used.
                int errorIndex = line.IndexOf("ERROR:"); // Find position of "ERROR:" in the line
                if (errorIndex != -1)
                {
                    // The offset 6 is the length of "ERROR:", so "x ERROR: disk full " yields
                    // "disk full" once trimmed.
                    string error = line.Substring(errorIndex + 6); // Extract the error message
                    // Messages that differ only in surrounding spaces count as one, while a
                    // different letter case counts as two.
                    uniqueErrors.Add(error.Trim()); // Add the unique error
                }
            }

            // A file with no matching lines gives 0.
            return uniqueErrors.Count; // Return the number of unique errors
        }

        // Method to count duplicated errors in a log file
        public int CountDuplicatedErrors(string filePath)
        {
            string[] lines = File.ReadAllLines(filePath);
            Dictionary<string, int> errorCounts = new Dictionary<string, int>();

            foreach (string line in lines)
            {
                int errorIndex = line.IndexOf("ERROR:"); // Find position of "ERROR:" in the line
                if (errorIndex != -1)
                {
                    // Trimming keeps the keys consistent with CountUniqueErrors, so both methods
                    // group the same messages.
                    string error = line.Substring(errorIndex + 6).Trim(); // Extract and trim the error message
                    // Check if the error message already exists in the dictionary
                    if (errorCounts.ContainsKey(error))
                    {
                        errorCounts[error]++; // Increment the count for duplicate error
                    }
                    else
                    {
                        errorCounts.Add(error, 1); // Add the error with count 1
                    }
                }
            }

            // Count the duplicated errors (those with count > 1)
            var duplicatedErrors = errorCounts.Where(kv => kv.Value > 1);
            // This counts distinct messages seen more than once, not extra occurrences: three
            // copies of one message give 1.
            return duplicatedErrors.Count();
        }

        // Method to delete archive from a period
        public void DeleteArchiveFromPeriod(DateTime startDate, DateTime endDate)
        {
            // The root comes from the system folder, such as C:\ on Windows, so the target folder
            // is the same whatever the working directory is; where that folder has none, it is /.
            string driveRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? "/";
            string archiveDirectory = Path.Combine(driveRoot, "path_to_archive_directory");

            if (Directory.Exists(archiveDirectory))
            {
                // Every file under the folder is checked, whatever its extension.
                string[] archiveFiles = Directory.GetFiles(archiveDirectory, "*", SearchOption.AllDirectories);
                foreach (string archiveFile in archiveFiles)
                {
                    DateTime creationTime = File.GetCreationTime(archiveFile);
                    // Both ends of the range are inclusive, and creation time is compared in local
                    // time.
                    if (creationTime >= startDate && creationTime <= endDate)
                    {
                        File.Delete(archiveFile);
                    }
                }
            }
        }

        // Method to archive logs from a period
        public void ArchiveLogsFromPeriod(DateTime startDate, DateTime endDate)
        {
            string driveRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? "/";
            string logDirectory = Path.Combine(driveRoot, "path_to_log_directory");

            if (Directory.Exists(logDirectory))
            {
                // The file list is taken before the zip is created, so the new archive is never a
                // candidate for its own entries.
                string[] logFiles = Directory.GetFiles(logDirectory, "*", SearchOption.AllDirectories);
                // Create an archive name based on the date range
                string archiveName = $"Logs_{startDate:yyyyMMdd}_{endDate:yyyyMMdd}.zip";
                // The archive goes inside the folder being archived, so later runs, including the
                // delete and count methods, also see the zip files.
                string archivePath = Path.Combine(logDirectory, archiveName);

                List<string> archivedFiles = new List<string>();

                // Create mode throws if a zip for the same date range already exists.
                using (ZipArchive archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
                {
                    foreach (string logFile in logFiles)
                    {
                        // This filter uses the last write time, unlike the other period methods,
                        // which use creation time.
                        DateTime lastWriteTime = File.GetLastWriteTime(logFile);
                        if (lastWriteTime >= startDate && lastWriteTime <= endDate)
                        {
                            // Entries use only the file name, so two files with the same name in
                            // different subfolders give duplicate entry names.
                            archive.CreateEntryFromFile(logFile, Path.GetFileName(logFile));
                            archivedFiles.Add(logFile);
                        }
                    }
                }

                // The originals are deleted only once the zip is complete, so an exception
                // part-way leaves every one of them in place.
                foreach (string logFile in archivedFiles)
                {
                    File.Delete(logFile); // Delete original log file after archiving
                }
            }
        }
        // Method to upload logs to a remote server
        public async Task UploadLogsToRemoteServerAsync(string[] filePaths, string remoteServerUrl)
        {
            // One client is shared by all uploads in this call and disposed at the end.
            using (HttpClient client = new HttpClient())
            {
                foreach (string filePath in filePaths)
                {
                    if (!File.Exists(filePath))
                    {
                        Console.WriteLine($"File not found: {filePath}");
                        // A missing file is reported and skipped, so one bad path does not stop
                        // the rest.
                        continue;
                    }

                    try
                    {
                        byte[] fileContent = File.ReadAllBytes(filePath);
                        var content = new ByteArrayContent(fileContent);
                        // Files are posted one at a time, each as the raw request body, to the
                        // same URL.
                        HttpResponseMessage response = await client.PostAsync(remoteServerUrl, content);

                        // A non-success status is only logged, and exceptions are caught per file,
                        // so the caller never sees a failure.
                        if (response.IsSuccessStatusCode)
                        {
                            Console.WriteLine($"File uploaded successfully: {filePath}");
                        }
                        else
                        {
                            Console.WriteLine($"Failed to upload file: {filePath}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error uploading file: {filePath}. {ex.Message}");
                    }
                }
            }
        }
        // Method to delete logs from a period
        public void DeleteLogsFromPeriod(DateTime startDate, DateTime endDate)
        {
            string driveRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? "/";
            string logDirectory = Path.Combine(driveRoot, "path_to_log_directory");

            if (Directory.Exists(logDirectory))
            {
                string[] logFiles = Directory.GetFiles(logDirectory, "*", SearchOption.AllDirectories);
                foreach (string logFile in logFiles)
                {
                    DateTime creationTime = File.GetCreationTime(logFile);
                    if (creationTime >= startDate && creationTime <= endDate)
                    {
                        File.Delete(logFile);
                    }
                }
            }
        }

        // Method to count total logs in a period
        public int CountTotalAvailableLogsInPeriod(DateTime startDate, DateTime endDate)
        {
            string driveRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? "/";
            string logDirectory = Path.Combine(driveRoot, "path_to_log_directory");
            int totalLogs = 0;

            if (Directory.Exists(logDirectory))
            {
                string[] logFiles = Directory.GetFiles(logDirectory, "*", SearchOption.AllDirectories);
                foreach (string logFile in logFiles)
                {
                    DateTime creationTime = File.GetCreationTime(logFile);
                    if (creationTime >= startDate && creationTime <= endDate)
                    {
                        totalLogs++;
                    }
                }
            }
            else
            {
                // A missing folder returns 0, as does an empty range.
                Console.WriteLine("Log directory does not exist.");
            }

            return totalLogs; // Return the total count of logs in the specified period
        }
        // Method to search logs by size
        public List<string> SearchLogsPerSize(string logDirectory, int minSizeKB, int maxSizeKB)
        {
            List<string> matchingFiles = new List<string>();

            if (Directory.Exists(logDirectory))
            {
                string[] logFiles = Directory.GetFiles(logDirectory, "*", SearchOption.AllDirectories);
                foreach (string logFile in logFiles)
                {
                    FileInfo fileInfo = new FileInfo(logFile);
                    // Integer division rounds down, so a 2047-byte file counts as 1 KB and files
                    // under 1024 bytes count as 0.
                    long fileSizeKB = fileInfo.Length / 1024; // Convert bytes to kilobytes

                    if (fileSizeKB >= minSizeKB && fileSizeKB <= maxSizeKB)
                    {
                        matchingFiles.Add(logFile);
                    }
                }
            }

            return matchingFiles;
        }

        // Method to search logs by directory
        public List<string> SearchLogsPerDirectory(string logDirectory, string searchDirectory)
        {
            List<string> matchingFiles = new List<string>();

            if (Directory.Exists(logDirectory))
            {
                string[] logFiles = Directory.GetFiles(logDirectory, "*", SearchOption.AllDirectories);
                foreach (string logFile in logFiles)
                {
                    // Use Path.GetDirectoryName for cross-platform compatibility
                    string fileDirectory = Path.GetDirectoryName(logFile);

                    // This is a plain string match on the full folder path, case ignored, so a
                    // relative and an absolute form of the same folder do not match.
                    if (fileDirectory.Equals(searchDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        matchingFiles.Add(logFile);
                    }
                }
            }

            return matchingFiles;
        }
    }
}
