/*
 * Runs every six hours and deletes dated log files past a fourteen-day retention. It reads the
 * date from the end of each file name rather than from the file's timestamps.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;

namespace Gallelio.InspectR.Services.BackgroundTasks
{
    /// <summary>
    /// Deletes the dated log files (ErrorLog-yyyy-MM-dd.log, ActivityLog-yyyy-MM-dd.log) once they
    /// are older than the retention period.
    /// </summary>
    public class CleanupLogFilesTask : IBackgroundTask
    {
        private static readonly TimeSpan LogFileRetention = TimeSpan.FromDays(14);

        private readonly FileSystemService fileSystem;

        public CleanupLogFilesTask(FileSystemService fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public TimeSpan Interval => TimeSpan.FromHours(6);

        public bool IsEnabled => true;

        public Task ExecuteAsync()
        {
            string logDirectory = fileSystem.LogFileDirectory;
            if (!Directory.Exists(logDirectory))
                return Task.CompletedTask;

            // Local date minus fourteen days; a file dated fifteen days ago is deleted, while one
            // dated exactly fourteen days ago is kept, since the test is strictly less.
            DateTime oldestKept = DateTime.Today - LogFileRetention;

            // Only the top level of the directory is searched, and only files ending in .log.
            foreach (string logFile in Directory.EnumerateFiles(logDirectory, "*.log"))
            {
                // The date is the last ten characters of the name, after the type and a dash.
                string name = Path.GetFileNameWithoutExtension(logFile);
                // A name of ten characters or fewer, or one whose last ten characters are not a
                // yyyy-MM-dd date, is left untouched.
                if (name.Length > 10 &&
                    DateTime.TryParseExact(name.Substring(name.Length - 10), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out DateTime logDate) &&
                    logDate < oldestKept)
                {
                    Log.Activity(nameof(CleanupLogFilesTask), $"Deleting old log file \"{Path.GetFileName(logFile)}\"");
                    FileUtility.TryDelete(logFile);
                }
            }

            return Task.CompletedTask;
        }
    }
}
