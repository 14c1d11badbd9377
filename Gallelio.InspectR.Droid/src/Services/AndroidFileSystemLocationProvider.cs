/*
 * Reports the application's private files directory, taken from the injected Context, as the data
 * directory for shared code.
 */
using System;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services.Abstract;
using Environment = System.Environment;
using Context = Android.Content.Context;

namespace Gallelio.InspectR.Droid.Services {
    /// <inheritdoc />
    public class AndroidFileSystemLocationProvider : IFileSystemLocationProvider {
        /// <summary>
        /// Read on every access of ApplicationDataDirectory; the path is not cached.
        /// </summary>
        private readonly Context context;

        /// <inheritdoc />
        public AndroidFileSystemLocationProvider(IOptions<DataOptions> dataOptions, Context context) {
            this.context = context;
        }

        /// <inheritdoc />
        public string ApplicationDataDirectory => context.FilesDir.AbsolutePath;
    }
}
