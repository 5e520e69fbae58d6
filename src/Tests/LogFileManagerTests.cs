/*
 * Each test builds a LogFileManager, calls one method and checks the result against the files
 * Setup wrote. The tests know the exact contents, sizes and times of those files. The period tests
 * use a window from seven days ago to now, which holds every file Setup has just written, and one
 * test uses a window a year back, which holds none. The archive test also checks what is left on
 * disk afterwards. The upload test answers each request through a local HttpListener until the
 * upload task ends.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MyLibrary.Tests
{
    /// <summary>
    /// The tests run on the manager's own fixed folders under the system drive root, and on a log
    /// file in the working directory, which Setup creates and Cleanup removes.
    /// </summary>
    [TestClass]
    public class LogFileManagerTests
    {
        /// <summary>
        /// A relative path, so the file lands in the working directory.
        /// </summary>
        private const string LogFilePath = "test_log.txt";
        // Same root rule as the manager
        private static readonly string DriveRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? "/";
        /// <summary>
        /// Must equal the folder name the manager builds; if the two differ, the tests check a
        /// folder the manager never touches.
        /// </summary>
        private static readonly string ArchiveDirectory = Path.Combine(DriveRoot, "path_to_archive_directory");
        private static readonly string LogDirectory = Path.Combine(DriveRoot, "path_to_log_directory");

        [TestInitialize]
        public void Setup()
        {
            // Two messages, one of them twice; the "Error:" line is not counted.
            File.WriteAllText(LogFilePath, "ERROR: Test error\nERROR: Another error\n x ERROR: Test error \nError: Other error");
            // CreateDirectory does nothing if the folder already exists, so a folder left by an
            // earlier run does not break Setup.
            Directory.CreateDirectory(ArchiveDirectory);
            Directory.CreateDirectory(LogDirectory);
            Directory.CreateDirectory(Path.Combine(LogDirectory, "old"));
            // The only file in the archive folder; its creation time is now, inside the seven-day
            // window.
            File.WriteAllText(Path.Combine(ArchiveDirectory, "archive.zip"), "archive");
            // 500 bytes, 2 KB and 20 KB, the last in a subfolder
            File.WriteAllText(Path.Combine(LogDirectory, "small.log"), new string('x', 500));
            // 2048 / 1024 gives exactly 2 KB, while 500 / 1024 gives 0 and 20480 / 1024 gives 20.
            File.WriteAllText(Path.Combine(LogDirectory, "medium.log"), new string('x', 2048));
            // The subfolder shows that the manager searches recursively, and it gives the
            // per-directory search a folder of its own.
            File.WriteAllText(Path.Combine(LogDirectory, "old", "large.log"), new string('x', 20480));
        }

        [TestCleanup]
        public void Cleanup()
        {
            // Each step checks first, because one test deletes the log folder itself.
            if (File.Exists(LogFilePath)) File.Delete(LogFilePath);
            if (Directory.Exists(ArchiveDirectory)) Directory.Delete(ArchiveDirectory, true);
            if (Directory.Exists(LogDirectory)) Directory.Delete(LogDirectory, true);
        }

        [TestMethod]
        public void CountUniqueErrors_ValidLogFile_ReturnsCorrectCount()
        {
            var logFileManager = new LogFileManager();
            int uniqueErrors = logFileManager.CountUniqueErrors(LogFilePath);
            // "Test error" and " x ERROR: Test error " both give "Test error" once trimmed, and
            // the search is case-sensitive, so "Error:" is skipped, which leaves two messages.
            Assert.AreEqual(2, uniqueErrors);
        }

        [TestMethod]
        public void CountDuplicatedErrors_ValidLogFile_ReturnsCorrectCount()
        {
            var logFileManager = new LogFileManager();
            int duplicatedErrors = logFileManager.CountDuplicatedErrors(LogFilePath);
            // Only "Test error" is counted twice, so exactly one message has a count above 1.
            Assert.AreEqual(1, duplicatedErrors);
        }

        [TestMethod]
        public void DeleteArchiveFromPeriod_ValidPeriod_ArchivesDeletedSuccessfully()
        {
            var logFileManager = new LogFileManager();
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now;
            logFileManager.DeleteArchiveFromPeriod(startDate, endDate);

            // archive.zip was created in Setup, inside the window, so it is deleted; the folder
            // itself stays.
            Assert.IsFalse(Directory.EnumerateFiles(ArchiveDirectory, "*", SearchOption.AllDirectories).Any());
        }

        [TestMethod]
        public void ArchiveLogsFromPeriod_ValidPeriod_LogsArchivedSuccessfully()
        {
            var logFileManager = new LogFileManager();
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now;
            // The zip is written into the log folder, but after the folder was listed, so it does
            // not archive itself.
            logFileManager.ArchiveLogsFromPeriod(startDate, endDate);

            var archives = Directory.GetFiles(LogDirectory, "*.zip", SearchOption.AllDirectories);
            Assert.IsTrue(archives.Length > 0);
            string archivePath = Path.Combine(LogDirectory, $"Logs_{startDate:yyyyMMdd}_{endDate:yyyyMMdd}.zip");
            using (ZipArchive archive = ZipFile.OpenRead(archivePath))
            {
                // Entries are named by file name alone, so the subfolder's file appears as
                // "large.log".
                CollectionAssert.AreEquivalent(new[] { "small.log", "medium.log", "large.log" }, archive.Entries.Select(entry => entry.Name).ToList());
            }
            // GetFiles lists only files, so the emptied "old" subfolder does not appear and the
            // zip is the only file left.
            CollectionAssert.AreEqual(new[] { archivePath }, Directory.GetFiles(LogDirectory, "*", SearchOption.AllDirectories));
        }

        [TestMethod]
        public void ArchiveLogsFromPeriod_LaterFileUnreadable_KeepsEveryOriginal()
        {
            var logFileManager = new LogFileManager();
            // The subfolder's file comes after the top-level ones and is held open, so adding it
            // fails.
            using (FileStream locked = new FileStream(Path.Combine(LogDirectory, "old", "large.log"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // FileShare.None makes reading large.log throw an IOException while the earlier
                // files are already in the zip.
                Assert.ThrowsExactly<IOException>(() => logFileManager.ArchiveLogsFromPeriod(DateTime.Now.AddDays(-7), DateTime.Now));
            }

            // The files that were already zipped still exist, because the delete loop never ran.
            Assert.IsTrue(File.Exists(Path.Combine(LogDirectory, "small.log")));
            Assert.IsTrue(File.Exists(Path.Combine(LogDirectory, "medium.log")));
        }

        [TestMethod]
        public void UploadLogsToRemoteServer_ValidFiles_UploadsSuccessful()
        {
            var logFileManager = new LogFileManager();
            string smallLog = Path.Combine(LogDirectory, "small.log");
            // The missing file in the middle is skipped, so only the first and last reach the
            // server, in that order.
            var filesToUpload = new[] { LogFilePath, Path.Combine(LogDirectory, "missing.log"), smallLog };

            // A listener on a free local port takes the place of the server.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            // Binding port 0 lets the system pick a free port; it is then read and released so
            // that HttpListener can take it.
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/upload/");
            listener.Start();

            // Each upload waits for its response, so every request has been answered once the
            // upload task ends.
            List<byte[]> bodies = new List<byte[]>();
            Task upload = logFileManager.UploadLogsToRemoteServerAsync(filesToUpload, $"http://127.0.0.1:{port}/upload/");
            Task<HttpListenerContext> next = listener.GetContextAsync();
            // WaitAny returns 0 when a request arrives before the upload task ends; once the
            // upload ends, the loop stops.
            while (Task.WaitAny(next, upload) == 0)
            {
                HttpListenerContext context = next.Result;
                Assert.AreEqual("POST", context.Request.HttpMethod);
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                bodies.Add(body.ToArray());
                // Closing the response sends the default 200, so the client sees success and goes
                // on to the next file.
                context.Response.Close();
                next = listener.GetContextAsync();
            }
            // Wait rethrows any exception from the upload task.
            upload.Wait();
            listener.Close();

            // Two bodies, because the missing file sends no request.
            Assert.AreEqual(2, bodies.Count);
            CollectionAssert.AreEqual(File.ReadAllBytes(LogFilePath), bodies[0]);
            CollectionAssert.AreEqual(File.ReadAllBytes(smallLog), bodies[1]);
        }

        [TestMethod]
        public void DeleteLogsFromPeriod_ValidPeriod_LogsDeletedSuccessfully()
        {
            var logFileManager = new LogFileManager();
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now;
            logFileManager.DeleteLogsFromPeriod(startDate, endDate);

            // All three logs were created now, so all are deleted; the empty "old" folder is not a
            // file and is not counted.
            Assert.IsFalse(Directory.EnumerateFiles(LogDirectory, "*", SearchOption.AllDirectories).Any());
        }

        [TestMethod]
        public void CountTotalAvailableLogsInPeriod_ValidPeriod_ReturnsCorrectCount()
        {
            var logFileManager = new LogFileManager();
            var startDate = DateTime.Now.AddDays(-7);
            var endDate = DateTime.Now;
            int totalLogs = logFileManager.CountTotalAvailableLogsInPeriod(startDate, endDate);

            // All three logs fall in the window, so the count is 3.
            Assert.AreEqual(Directory.GetFiles(LogDirectory, "*", SearchOption.AllDirectories).Length, totalLogs);
        }

        [TestMethod]
        public void PeriodMethods_PeriodWithoutFilesOrMissingFolder_ChangeAndCountNothing()
        {
            var logFileManager = new LogFileManager();
            // The window ends a year ago, well before Setup created the files.
            var startDate = DateTime.Now.AddYears(-1).AddMonths(-1);
            var endDate = DateTime.Now.AddYears(-1);
            logFileManager.DeleteLogsFromPeriod(startDate, endDate);
            logFileManager.DeleteArchiveFromPeriod(startDate, endDate);

            Assert.AreEqual(0, logFileManager.CountTotalAvailableLogsInPeriod(startDate, endDate));
            // Nothing was deleted: still three logs and the one archive file.
            Assert.AreEqual(3, Directory.GetFiles(LogDirectory, "*", SearchOption.AllDirectories).Length);
            Assert.AreEqual(1, Directory.GetFiles(ArchiveDirectory, "*", SearchOption.AllDirectories).Length);

            Directory.Delete(LogDirectory, true);
            // With the folder gone, the method writes a message and returns 0 instead of throwing.
            Assert.AreEqual(0, logFileManager.CountTotalAvailableLogsInPeriod(DateTime.Now.AddDays(-7), DateTime.Now));
        }

        [TestMethod]
        public void SearchLogsPerSize_ValidSizeRange_ReturnsMatchingFiles()
        {
            var logFileManager = new LogFileManager();
            string logDirectory = LogDirectory;
            int minSizeKB = 1; // Minimum size for files
            int maxSizeKB = 10; // Maximum size for files
            var matchingFiles = logFileManager.SearchLogsPerSize(logDirectory, minSizeKB, maxSizeKB);

            Assert.IsTrue(matchingFiles.Count > 0); // Ensure files were returned
            foreach (var file in matchingFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                long fileSizeKB = fileInfo.Length / 1024;
                Assert.IsTrue(fileSizeKB >= minSizeKB && fileSizeKB <= maxSizeKB); // Validate size range
            }
            // Only the 2 KB file of Setup's 500 bytes, 2 KB and 20 KB is in range.
            CollectionAssert.AreEqual(new[] { Path.Combine(LogDirectory, "medium.log") }, matchingFiles);
        }

        [TestMethod]
        public void SearchLogsPerDirectory_ValidDirectory_ReturnsMatchingFiles()
        {
            var logFileManager = new LogFileManager();
            string logDirectory = LogDirectory;
            string searchDirectory = Path.Combine(LogDirectory, "OLD"); // Search the subfolder, case ignored

            // The top-level files have the log folder itself as their directory, so only the
            // subfolder's file matches.
            var matchingFiles = logFileManager.SearchLogsPerDirectory(logDirectory, searchDirectory);
            Assert.IsTrue(matchingFiles.Count > 0); // Ensure files were returned
            foreach (var file in matchingFiles)
            {
                Assert.IsTrue(Path.GetDirectoryName(file).Equals(searchDirectory, StringComparison.OrdinalIgnoreCase)); // Validate directory
            }
            // The returned path keeps the "old" spelling found on disk, not the "OLD" passed in.
            CollectionAssert.AreEqual(new[] { Path.Combine(LogDirectory, "old", "large.log") }, matchingFiles);
        }
    }
}
