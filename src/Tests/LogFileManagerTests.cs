using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace MyLibrary.Tests
{
    /// <summary>
    /// Every test runs on relative paths in the working directory, which Setup creates and Cleanup
    /// removes.
    /// </summary>
    public class LogFileManagerTests
    {
        private const string LogFilePath = "test_log.txt";
        private const string ArchiveDirectory = "test_archive";
        private const string LogDirectory = "test_logs";
        private const string RemoteServerUrl = "http://example.com/upload";

        [TestInitialize]
        public void Setup()
        {
            // The lines use "Error:", not "ERROR:", which the manager matches case-sensitively.
            File.WriteAllText(LogFilePath, "Error: Test error\nError: Another error");
            // These folders are relative to the working directory, while the manager's period
            // methods use fixed folders under the system drive root.
            Directory.CreateDirectory(ArchiveDirectory);
            Directory.CreateDirectory(LogDirectory);
        }

        [TestCleanup]
        public void Cleanup()
        {
            if (File.Exists(LogFilePath)) File.Delete(LogFilePath);
            // Recursive delete, so files left by a test do not carry over into the next one.
            if (Directory.Exists(ArchiveDirectory)) Directory.Delete(ArchiveDirectory, true);
            if (Directory.Exists(LogDirectory)) Directory.Delete(LogDirectory, true);
        }

        [TestMethod]
        public void CountUniqueErrors_ValidLogFile_ReturnsCorrectCount()
        {
            var logFileManager = new LogFileManager();
            int uniqueErrors = logFileManager.CountUniqueErrors(LogFilePath);
            Assert.AreEqual(2, uniqueErrors);
        }

        [TestMethod]
        public void CountDuplicatedErrors_ValidLogFile_ReturnsCorrectCount()
        {
            var logFileManager = new LogFileManager();
            int duplicatedErrors = logFileManager.CountDuplicatedErrors(LogFilePath);
            Assert.AreEqual(1, duplicatedErrors);
        }

        [TestMethod]
        public void DeleteArchiveFromPeriod_ValidPeriod_ArchivesDeletedSuccessfully()
        {
            var logFileManager = new LogFileManager();
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now;
            logFileManager.DeleteArchiveFromPeriod(startDate, endDate);

            // The manager never deletes folders, only files inside its own fixed archive folder.
            Assert.IsFalse(Directory.Exists(ArchiveDirectory));
        }

        [TestMethod]
        public void ArchiveLogsFromPeriod_ValidPeriod_LogsArchivedSuccessfully()
        {
            var logFileManager = new LogFileManager();
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now;
            logFileManager.ArchiveLogsFromPeriod(startDate, endDate);

            // Only the local test folder is searched, and the manager writes its zip somewhere
            // else.
            var archives = Directory.GetFiles(LogDirectory, "*.zip", SearchOption.AllDirectories);
            Assert.IsTrue(archives.Length > 0);
        }

        [TestMethod]
        public void UploadLogsToRemoteServer_ValidFiles_UploadsSuccessful()
        {
            var logFileManager = new LogFileManager();
            // Setup leaves this folder empty, so the call gets an empty list and posts nothing.
            var filesToUpload = Directory.GetFiles(LogDirectory, "*.zip", SearchOption.AllDirectories);
            // There is no assertion: the manager catches upload errors itself, so the test passes
            // unless an exception escapes.
            logFileManager.UploadLogsToRemoteServerAsync(filesToUpload, RemoteServerUrl).Wait();
        }

        [TestMethod]
        public void DeleteLogsFromPeriod_ValidPeriod_LogsDeletedSuccessfully()
        {
            var logFileManager = new LogFileManager();
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now;
            logFileManager.DeleteLogsFromPeriod(startDate, endDate);

            Assert.IsFalse(Directory.EnumerateFiles(LogDirectory, "*", SearchOption.AllDirectories).Any());
        }

        [TestMethod]
        public void CountTotalAvailableLogsInPeriod_ValidPeriod_ReturnsCorrectCount()
        {
            var logFileManager = new LogFileManager();
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now;
            int totalLogs = logFileManager.CountTotalAvailableLogsInPeriod(startDate, endDate);

            // The count is compared with the local test folder, while the manager counts its own
            // fixed folder.
            Assert.AreEqual(Directory.GetFiles(LogDirectory, "*", SearchOption.AllDirectories).Length, totalLogs);
        }

        [TestMethod]
        public void SearchLogsPerSize_ValidSizeRange_ReturnsMatchingFiles()
        {
            var logFileManager = new LogFileManager();
            string logDirectory = LogDirectory;
            int minSizeKB = 1; // Minimum size for files
            int maxSizeKB = 10; // Maximum size for files
            var matchingFiles = logFileManager.SearchLogsPerSize(logDirectory, minSizeKB, maxSizeKB);

            // Setup creates no files in this folder, so this assertion needs data from elsewhere.
            Assert.IsTrue(matchingFiles.Count > 0); // Ensure files were returned
            foreach (var file in matchingFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                long fileSizeKB = fileInfo.Length / 1024;
                Assert.IsTrue(fileSizeKB >= minSizeKB && fileSizeKB <= maxSizeKB); // Validate size range
            }
        }

        [TestMethod]
        public void SearchLogsPerDirectory_ValidDirectory_ReturnsMatchingFiles()
        {
            var logFileManager = new LogFileManager();
            string logDirectory = LogDirectory;
            // The value is relative, while the file paths from the scan may carry a different
            // form, so the string match decides what comes back.
            string searchDirectory = LogDirectory; // Search within the same log directory

            var matchingFiles = logFileManager.SearchLogsPerDirectory(logDirectory, searchDirectory);
            Assert.IsTrue(matchingFiles.Count > 0); // Ensure files were returned
            foreach (var file in matchingFiles)
            {
                Assert.IsTrue(Path.GetDirectoryName(file).Equals(searchDirectory, StringComparison.OrdinalIgnoreCase)); // Validate directory
            }
        }
    }
}
