/*
 * Holds names for the image cache, log, gallery and photos locations used by file system code.
 */
namespace Gallelio.InspectR.Options
{
    public class DataOptions
    {
        public string ImageCacheDirectory { get; set; }
        public string LogDirectory { get; set; }
        public string PhotoGalleryFolder { get; set; }
        public string PhotosDirectory { get; set; }
    }
}
