using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.Utility;

namespace Gallelio.InspectR.Services.BackgroundTasks
{
    /// <summary>
    /// Deletes photo files that no stored photo still waiting for upload refers to: files left
    /// behind by deleted photos or orders, and files of photos already uploaded.
    /// </summary>
    public class CleanupPhotosTask : IBackgroundTask
    {
        /// <summary>
        /// A photo's file is written before its record is stored, so recent files are left alone.
        /// </summary>
        private static readonly TimeSpan MinimumFileAge = TimeSpan.FromHours(1);

        private readonly FileSystemService fileSystem;
        private readonly RealmProvider realmProvider;

        public CleanupPhotosTask(FileSystemService fileSystem, RealmProvider realmProvider)
        {
            this.fileSystem = fileSystem;
            this.realmProvider = realmProvider;
        }

        public TimeSpan Interval => TimeSpan.FromHours(6);

        public bool IsEnabled => true;

        public Task ExecuteAsync()
        {
            string photosDirectory = fileSystem.PrivatePhotosDirectory;
            if (!Directory.Exists(photosDirectory))
                return Task.CompletedTask;

            // Stored paths are relative to the photos directory.
            HashSet<string> keptFiles = realmProvider.WithInstance(realm => realm.All<OrderPhoto>()
                .Where(photo => !photo.HasBeenUploaded)
                .ToList()
                .SelectMany(photo => new[] { photo.FilePath, photo.ThumbFilePath })
                .Where(path => !string.IsNullOrEmpty(path))
                .Select(path => Path.GetFullPath(Path.Combine(photosDirectory, path)))
                .ToHashSet());

            foreach (string file in Directory.EnumerateFiles(photosDirectory, "*", SearchOption.AllDirectories))
            {
                if (keptFiles.Contains(Path.GetFullPath(file)) || DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < MinimumFileAge)
                    continue;

                Log.Activity(nameof(CleanupPhotosTask), $"Deleting unused photo file \"{Path.GetFileName(file)}\"");
                FileUtility.TryDelete(file);
            }

            return Task.CompletedTask;
        }
    }
}
