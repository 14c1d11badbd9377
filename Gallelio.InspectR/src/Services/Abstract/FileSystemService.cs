/*
 * Builds app data paths. The data directory comes from the injected location provider. The image
 * cache, log and private photos directories each combine that directory with a relative name from
 * DataOptions. Error and activity log paths add a file name built from the date part of the given
 * value, so each calendar day maps to one file of each kind.
 */
using System;
using System.IO;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.Options;

namespace Gallelio.InspectR.Services.Abstract
{
    public class FileSystemService
    {
        private readonly IFileSystemLocationProvider fileSystemLocationProvider;
        private readonly DataOptions dataOptions;
        
        public FileSystemService(
            IFileSystemLocationProvider fileSystemLocationProvider,
            IOptions<DataOptions> dataOptions)
        {
            this.fileSystemLocationProvider = fileSystemLocationProvider;
            this.dataOptions = dataOptions.Value;
        }
        
        /// <summary>
        /// Read from the provider on every access, and the derived directories below are recomputed
        /// on every call.
        /// </summary>
        public string DataDirectory => this.fileSystemLocationProvider.ApplicationDataDirectory;
        
        /// <summary>
        /// Path.Combine returns the option value alone if it is a rooted path, so absolute settings
        /// bypass DataDirectory.
        /// </summary>
        public string ImageCacheDirectory => Path.Combine(DataDirectory, dataOptions.ImageCacheDirectory);
        
        public string LogFileDirectory => Path.Combine(DataDirectory, dataOptions.LogDirectory);
        
        public string PrivatePhotosDirectory => Path.Combine(DataDirectory, dataOptions.PhotosDirectory);
        
        public string GetErrorLogFilePath(DateTime dateTime)
        {
            // Only the date is used; any two times on the same day give the same error log path.
            var fileName = $"ErrorLog-{dateTime:yyyy-MM-dd}.log";
            return Path.Combine(LogFileDirectory, fileName);
        }

        public string GetActivityLogFilePath(DateTime dateTime)
        {
            var fileName = $"ActivityLog-{dateTime:yyyy-MM-dd}.log";
            return Path.Combine(LogFileDirectory, fileName);
        }
    }
}
