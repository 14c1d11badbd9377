/*
 * Realm migration from schema version 2 to 3 that gives every order photo in the new realm a
 * thumbnail source. Photos already uploaded reuse their existing image source. Local photos get a
 * resized copy written beside the original file under the private photos directory, and both
 * thumbnail fields are set to that copy's relative path. The injected file system service supplies
 * the photos directory that the stored relative paths are resolved against.
 */
using System.IO;
using System.Linq;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;
using Realms;

namespace Gallelio.InspectR.Realms.Migrations
{
    [RealmMigration(2, 3)]
    public class AddOrderPhotoThumbnails : IRealmMigration
    {
        private readonly FileSystemService fileSystem;

        public AddOrderPhotoThumbnails(FileSystemService fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public void Migrate(Realm oldRealm, Realm newRealm)
        {
            // Create thumbnail files and new paths for existing orders
            var photos = newRealm.All<OrderPhoto>().ToList();
            foreach (var (_, photo) in photos.Pairs())
            {
                if (photo.HasBeenUploaded)
                {
                    // Uploaded photos get no local thumbnail file; the thumbnail shows the same
                    // source as the full image.
                    photo.ThumbImageSource = photo.ImageSource;
                }
                else
                {
                    GeneratePhotoThumb(photo);
                }
            }
        }
        
        private void GeneratePhotoThumb(OrderPhoto photo)
        {
            // Paths are relative to PhotosDirectory
            var directoryPart = Path.GetDirectoryName(photo.FilePath);
            var fileName = Path.GetFileNameWithoutExtension(photo.FilePath);
            var extension = Path.GetExtension(photo.FilePath);
            // For a FilePath of "orders/a.jpg" this gives "a_thumb.jpg", so the thumbnail path
            // becomes "orders/a_thumb.jpg" in the same folder.
            var thumbnailFileName = $"{fileName}_thumb{extension}";
            var thumbnailPath = Path.Combine(directoryPart, thumbnailFileName);
                
            // Only these full paths touch the disk; the database keeps the relative form so it
            // stays valid if the data directory moves.
            var originalImagePath = Path.Combine(fileSystem.PrivatePhotosDirectory, photo.FilePath);
            var thumbnailFullPath = Path.Combine(fileSystem.PrivatePhotosDirectory, thumbnailPath);

            using var readStream = File.OpenRead(originalImagePath);
            // FileMode.Create truncates any existing thumbnail at this path, so running the
            // migration again overwrites it instead of failing.
            using var writeStream = File.Open(thumbnailFullPath, FileMode.Create, FileAccess.Write, FileShare.None);
            using var thumbStream = ImageUtility.ResizeAndOrientImage(readStream, 256, 95);
                
            // Copy the in-memory stream to the thumbnail file
            thumbStream.CopyTo(writeStream);
            // Flushing before the paths are stored ensures the bytes reach the file before the
            // database points at it.
            writeStream.Flush();

            // Update the relative paths in the DB
            photo.ThumbFilePath = thumbnailPath;
            photo.ThumbImageSource = thumbnailPath;
        }
    }
}
