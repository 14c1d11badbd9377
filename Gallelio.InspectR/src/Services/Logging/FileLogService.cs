/*
 * Appends timestamped lines to either an error log or an activity log, whose paths
 * FileSystemService picks from the current time. The public level methods only build a prefix and
 * hand off to WriteLogLine. Verbose, Debug, Info, Warn and Error all write to the error log, and
 * Activity writes to the activity log. Each file type has one Mutex, held while a single line is
 * opened, written and closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;

using LogConst = Gallelio.InspectR.Utility.Constants.Logging;

namespace Gallelio.InspectR.Services.Logging
{
    public class FileLogService : ILogService
    {
        enum LogFileType
        {
            Error,
            Activity
        }

        /// <summary>
        /// Static, so every instance of this class waits on the same Mutex for a given file type.
        /// </summary>
        private static readonly Dictionary<LogFileType, Mutex> LogFileLocks = new Dictionary<LogFileType, Mutex>
        {
            { LogFileType.Error, new Mutex() },
            { LogFileType.Activity, new Mutex() }
        };

        private readonly FileSystemService fileService;

        public FileLogService(FileSystemService fileService)
        {
            this.fileService = fileService;
        }

        private void WriteLogLine(LogFileType fileType, string message)
        {
            var mutex = LogFileLocks[fileType];
            var filePath = fileType == LogFileType.Activity ? this.fileService.GetActivityLogFilePath(DateTime.Now)
                                                            : this.fileService.GetErrorLogFilePath(DateTime.Now);
            // Creates the log folder if it is missing, before any lock is taken.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            lock (mutex)
            {
                try
                {
                    // Tries in 20 ms slices, sleeping another 20 ms after each timeout, until the
                    // Mutex is acquired; the ReleaseMutex in the finally block pairs with this
                    // wait.
                    while (!mutex.WaitOne(20))
                    {
                        System.Threading.Thread.Sleep(20);
                    }

                    // Checked before File.Open because FileMode.Append creates a missing file; the
                    // header goes only into a file that did not exist yet.
                    var writeHeader = !File.Exists(filePath);

                    using (var fileWriter = File.Open(filePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                    using (var writer = new StreamWriter(fileWriter))
                    {
                        if (writeHeader)
                            writer.WriteLine(LogConst.LogFileHeader);
                        // Each line starts with a local timestamp to hundredths of a second,
                        // followed by the message with its level and tag prefix already added.
                        writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.ff} - {message}");

                        writer.Flush();
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        public void Verbose(string tag, string message) => this.WriteLogLine(LogFileType.Error, $"[VERBOSE] [{tag}] {message}");
        public void Debug(string tag, string message) => this.WriteLogLine(LogFileType.Error, $"[DEBUG] [{tag}] {message}");
        public void Info(string tag, string message) => this.WriteLogLine(LogFileType.Error, $"[INFO] [{tag}] {message}");
        public void Warn(string tag, string message) => this.WriteLogLine(LogFileType.Error, $"[WARN] [{tag}] {message}");
        public void Error(string tag, string message) => this.WriteLogLine(LogFileType.Error, $"[ERROR] [{tag}] {message}");
        public void Activity(string tag, string message) => this.WriteLogLine(LogFileType.Activity, $"[{tag}] {message}");
    }
}
