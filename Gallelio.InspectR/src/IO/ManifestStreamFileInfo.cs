/*
 * Presents one embedded manifest resource of an assembly as a read-only file entry. The
 * constructor looks the resource up by its full name and, only when it is found, opens one stream
 * that is kept for Length, while CreateReadStream opens a new stream on each call.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.FileProviders;

namespace Gallelio.InspectR.IO
{
    public class ManifestStreamFileInfo : IFileInfo
    {
        public ManifestStreamFileInfo(Assembly assembly, string fullResourceName)
        {
            Assembly = assembly;
            Name = fullResourceName;

            // Null here means the assembly has no resource of that name; Exists depends on it, and
            // Length works only when it is set.
            ResourceInfo = Assembly.GetManifestResourceInfo(fullResourceName);
            if (ResourceInfo != null)
                Stream = Assembly.GetManifestResourceStream(fullResourceName);
        }

        /// <summary>
        /// Opens a new stream on every call, which the caller disposes.
        /// </summary>
        public Stream CreateReadStream() => Assembly.GetManifestResourceStream(Name);

        public Assembly Assembly { get; }
        public string Name { get; }
        public ManifestResourceInfo ResourceInfo { get; }
        public Stream Stream { get; }

        public bool Exists => ResourceInfo != null;
        public long Length => Stream.Length;
        public string PhysicalPath => null;
        public DateTimeOffset LastModified => DateTimeOffset.MinValue;
        public bool IsDirectory => false;
    }
}
