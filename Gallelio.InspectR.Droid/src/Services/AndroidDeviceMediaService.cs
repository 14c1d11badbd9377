/*
 * Saves a photo stream into the device gallery through the MediaStore content provider. A row is
 * inserted with the file name and a JPEG MIME type, then the stream is copied into the output
 * stream the content resolver opens for that row. On Android Q and later the row also gets a
 * folder under Pictures and is marked pending while the bytes are written, then updated to not
 * pending.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Provider;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Droid.Services {
    /// <inheritdoc cref="IDeviceMediaService"/>
    public class AndroidDeviceMediaService : IDeviceMediaService {
        /// <summary>
        /// The device context to use
        /// </summary>
        private Context Context { get; }

        /// <summary>
        /// The data options
        /// </summary>
        private DataOptions DataOptions { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidDeviceMediaService"/> class.
        /// </summary>
        /// <param name="context">The device context to use</param>
        /// <param name="dataOptions">The data options</param>
        public AndroidDeviceMediaService(Context context, IOptions<DataOptions> dataOptions) {
            Context = context;
            // The options value is captured once, at construction.
            DataOptions = dataOptions.Value;
        }

        /// <inheritdoc />
        public async Task SavePhotoToGalleryAsync(Stream photoStream, string photoFilename) {
            var isAndroidQ = Build.VERSION.SdkInt >= BuildVersionCodes.Q;

            // values to send to MediaStore
            var contentValues = new ContentValues();

            contentValues.Put(MediaStore.IMediaColumns.DisplayName, photoFilename);
            // The MIME type is fixed, whatever the stream actually holds.
            contentValues.Put(MediaStore.IMediaColumns.MimeType, "image/jpeg");

            if (isAndroidQ) {
                // Example: a PhotoGalleryFolder of "Inspections" gives the relative path
                // "Pictures/Inspections"; older versions get no relative path.
                contentValues.Put(MediaStore.IMediaColumns.RelativePath, Path.Combine(global::Android.OS.Environment.DirectoryPictures, DataOptions.PhotoGalleryFolder));
                // Pending hides the entry from other apps until the write below finishes and the
                // flag is cleared.
                contentValues.Put(MediaStore.IMediaColumns.IsPending, 1); // isPending = true;
            }

            // Q and later insert into the primary external volume; older versions use the generic
            // external volume name.
            var uri = MediaStore.Images.Media.GetContentUri(isAndroidQ ? MediaStore.VolumeExternalPrimary : MediaStore.VolumeExternal);

            // Insert returns null when the provider refuses the row; that becomes an
            // InvalidOperationException before any bytes are written.
            var photoUri = Context.ContentResolver.Insert(uri, contentValues) ?? throw new InvalidOperationException("Could not save photo to device gallery");
            await using (var fileStream = Context.ContentResolver.OpenOutputStream(photoUri)) {
                await photoStream.CopyToAsync(fileStream);
                await fileStream.FlushAsync();
            }

            if (isAndroidQ) {
                // A fresh ContentValues makes the update send only IsPending = 0, without
                // rewriting the name, MIME type and path.
                contentValues.Dispose();
                contentValues = new ContentValues();

                contentValues.Put(MediaStore.IMediaColumns.IsPending, 0); // isPending = false;
                Context.ContentResolver.Update(photoUri, contentValues, null, null);
            }
        }

        /// <inheritdoc />
        public Task<bool> VerifyPhotoPermissionsAsync(bool requestIfNeeded = true) {
            return Task.FromResult(true);
        }
    }
}
