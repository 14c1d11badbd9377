/*
 * Serves the embedded manifest resources of one assembly as files. It turns a relative path into a
 * dotted resource name under a root namespace and wraps that name in a file entry. Directory
 * listing and change watching are not offered, so only single-file lookups work.
 */
using System.Reflection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace Gallelio.InspectR.IO
{
    public class ManifestStreamFileProvider : IFileProvider
    {
        const string DefaultRootNamespace = "Gallelio.InspectR";

        public ManifestStreamFileProvider(Assembly assembly, string rootNamespace = DefaultRootNamespace)
        {
            Assembly = assembly;
            RootNamespace = rootNamespace;
        }

        public Assembly Assembly { get; }
        public string RootNamespace { get; }

        public IFileInfo GetFileInfo(string subpath)
        {
            // Manifest resource names use dots, so both slash kinds become dots; for example
            // "Config/app.json" becomes "Gallelio.InspectR.Config.app.json".
            var relativeResourceName = subpath.Replace('\\', '.').Replace('/', '.');
            var resourceFullName = RootNamespace + "." + relativeResourceName;
            return new ManifestStreamFileInfo(Assembly, resourceFullName);
        }

        public IDirectoryContents GetDirectoryContents(string subpath) => new NotFoundDirectoryContents();

        /// <summary>
        /// Returns null, so callers get no change notifications.
        /// </summary>
        public IChangeToken Watch(string filter) => null;
    }
}
