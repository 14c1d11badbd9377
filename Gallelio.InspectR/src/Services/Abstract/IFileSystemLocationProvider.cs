/*
 * Exposes the application's data directory as a single read-only path string.
 */
namespace Gallelio.InspectR.Services.Abstract
{
    public interface IFileSystemLocationProvider
    {
        string ApplicationDataDirectory { get; }
    }
}
