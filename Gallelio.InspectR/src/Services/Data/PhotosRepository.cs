/*
 * Keeps an order's photo records in Realm in step with the API and with the device's private photo
 * folder. AttachRemotePhotosAsync merges the API photo list into the order. It reuses records
 * matched by order code and BfileId, creates missing ones through AttachPhotoAsync, and removes
 * uploaded records that the API no longer lists. AttachLocalPhotos, FixPhotoSequences and
 * FixPhotoLabels then attach not-yet-uploaded photos, renumber them after the uploaded ones and
 * repair label links. AttachPhotoAsync assigns ids and sequences under a static lock, then can
 * save a stream to a per-order folder and build a thumbnail. Stored file paths are relative to the
 * private photos directory, and DeletePhoto and GeneratePhotoThumbAsync join them back onto it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Api;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;
using Nito.AsyncEx;
using Realms;
using SkiaSharp;
using FileMode = System.IO.FileMode;
using IContainer = Autofac.IContainer;
using Log = Gallelio.InspectR.Utility.Log;

namespace Gallelio.InspectR.Services.Data
{
    public class PhotosRepository : RepositoryBase<OrderPhoto, int>
    {
        /// <summary>
        /// Static, so every repository instance shares one lock. It serialises id and sequence
        /// allocation in AttachPhotoAsync and the search for a free file name in
        /// SaveLocalPhotoFileAsync.
        /// </summary>
        private static readonly AsyncLock PhotosLock = new AsyncLock();

        private readonly ApiOptions apiOptions;
        private readonly FileSystemService fileSystem;

        public PhotosRepository(IOptions<ApiOptions> apiOptions, FileSystemService fileSystem)
        {
            // The options value is read once here, so the BaseUrl used for remote image sources
            // stays fixed for this instance.
            this.apiOptions = apiOptions.Value;
            this.fileSystem = fileSystem;
        }

        // Merge API photos

        public async Task AttachRemotePhotosAsync(OrderApiModel apiOrder, Order order)
        {
            // A null list leaves the order untouched, including the cleanup below. An empty list
            // instead makes the cleanup remove every uploaded photo of the order.
            if (apiOrder.ExistingPhotos != null)
            {
                List<OrderPhoto> apiPhotos = new List<OrderPhoto>();

                foreach (OrderPhotoApiModel existingPhoto in apiOrder.ExistingPhotos.OrderBy(p => p.Sequence))
                {
                    // Check if the photo already exists in Realm
                    OrderPhoto photo = Realm.All<OrderPhoto>()
                        .SingleOrDefault(p => p.OrderCode == order.ConfirmationCode
                                              && p.BfileId == existingPhoto.BfileId);

                    // Special label handling function for both code-paths
                    PhotoLabel GetPhotoLabel(int? labelId)
                    {
                        if (labelId == null)
                        {
                            return null;
                        }

                        // A missing label is logged and returned as null, so the photo is stored
                        // without a label.
                        PhotoLabel label = order.PhotoLabels.SingleOrDefault(i => i.Id == existingPhoto.LabelId);

                        if (label == null)
                        {
                            Log.Warning(nameof(OrdersRepository),
                                $"Warning: could not find label with ID {existingPhoto.LabelId} for photo {existingPhoto.BfileId} (order {order.ConfirmationCode})");
                        }

                        return label;
                    }

                    if (photo == null)
                    {
                        // Attach new photo

                        PhotoLabel newLabel = GetPhotoLabel(existingPhoto.LabelId);
                        // True only when a label was found and it has no MainPhoto yet. In that
                        // case the new photo becomes that label's main photo; with no label, or a
                        // label that already has a main, it is false.
                        var isMainForLabel = newLabel is { MainPhoto: null };
                        photo = await AttachPhotoAsync(order,
                            newLabel,
                            isMainForLabel);
                        // BfileId is set after AttachPhotoAsync has created the record, and it is
                        // the key the lookup above matches on the next merge.
                        photo.BfileId = existingPhoto.BfileId;
                    }
                    else
                    {
                        // The label changes only when the ids differ. Null against null counts as
                        // equal, so an unlabeled photo stays unlabeled.
                        if (photo.Label?.Id != existingPhoto.LabelId)
                        {
                            PhotoLabel label = GetPhotoLabel(existingPhoto.LabelId);

                            // Alter photo's label
                            ChangePhotoLabel(photo, label);
                        }

                        order.Photos.Add(photo);
                    }

                    // apiPhotos gathers every record matched or created in this pass; the cleanup
                    // below keeps only these.
                    apiPhotos.Add(photo);

                    // Update some remote-only properties
                    photo.Sequence = existingPhoto.Sequence;
                    // Marking the photo uploaded excludes it from AttachLocalPhotos and from
                    // renumbering in FixPhotoSequences, and makes it subject to the cleanup below.
                    photo.HasBeenUploaded = true;
                    // Both image sources point at the remote thumbnail route built from BfileId.
                    photo.ImageSource = $"{apiOptions.BaseUrl}/{Utility.Constants.Api.Routes.ImageThumb(photo.BfileId)}";
                    photo.ThumbImageSource = photo.ImageSource;
                }

                // De-dupe photos list in realm
                var strayPhotos = Realm.All<OrderPhoto>().Where(
                    p => p.HasBeenUploaded
                         && p.OrderCode == order.ConfirmationCode);

                // Example: the API lists BfileIds A and B while Realm also holds an uploaded photo
                // C for this order; C's Id was not seen in this pass, so C is removed.
                foreach (OrderPhoto photo in strayPhotos)
                {
                    if (!apiPhotos.Any(p => p.Id == photo.Id))
                    {
                        // photo with sequence X exists locally but not on remote, strange!
                        Realm.Remove(photo);
                    }
                }
            }
        }

        public void AttachLocalPhotos(Order order)
        {
            // Load all orders' local photos, get them in an unrestricted list

            List<OrderPhoto> localPhotos = Realm
                .All<OrderPhoto>()
                .Where(p => p.OrderCode == order.ConfirmationCode
                            && !p.HasBeenUploaded)
                .OrderBy(p => p.Sequence)
                .ToList();

            // Attach all unattached local photos to order's photos relation

            foreach (OrderPhoto photo in localPhotos)
            {
                // Comparing by Id keeps a photo that is already in the relation from being added
                // twice.
                if (!order.Photos.Any(p => p.Id == photo.Id))
                {
                    order.Photos.Add(photo);
                }
            }
        }

        public void FixPhotoSequences(Order order)
        {
            // Fix sequences for local photos

            List<OrderPhoto> localPhotos = order.Photos
                .Where(p => !p.HasBeenUploaded)
                .OrderBy(p => p.Sequence)
                .ToList();

            // Example: uploaded sequences 1, 2 and 5 with local sequences 3 and 7 give the local
            // photos 6 and 7. With no uploaded photos, numbering starts at 1, since 0 is the
            // fallback passed in.
            var sequence = order.Photos
                .Where(p => p.HasBeenUploaded)
                .OrderBy(p => p.Sequence)
                .ToList()
                .MaxOrDefault(p => p.Sequence, 0) + 1;

            foreach (OrderPhoto photo in localPhotos)
            {
                photo.Sequence = sequence++;
            }
        }

        public void FixPhotoLabels(Order order)
        {
            // Fix labels for detached photos

            var orphanPhotos = new List<OrderPhoto>();

            // Orphans are collected first because clearing Label inside this loop would change the
            // filtered sequence while it is being enumerated.
            foreach (OrderPhoto photo in order.Photos.Where(p => p.Label != null))
            {
                // A photo counts as orphaned when its label is not among the order's PhotoLabels.
                if (order.PhotoLabels.SingleOrDefault(l => l.Id == photo.Label.Id) == null)
                {
                    orphanPhotos.Add(photo);
                }
            }

            foreach (OrderPhoto photo in orphanPhotos)
            {
                // Unset label for detached photos
                photo.Label = null;
            }

            // Update label main photos for non empty labels

            foreach (PhotoLabel label in order.PhotoLabels)
            {
                // Only labels that have photos but no main photo get one, namely their
                // lowest-sequence photo.
                if (label.Photos.Any() && label.MainPhoto == null)
                {
                    // Set first sequence as label's main photo
                    label.MainPhoto = label.Photos.OrderBy(p => p.Sequence).First();
                }
            }
        }

        // Add/remove photo

        public async Task<OrderPhoto> AttachPhotoAsync(Order order, PhotoLabel label, bool isMainForLabel, Stream photoStream = null, string filename = null)
        {
            // Throws before anything is added to Realm.
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            var localPhoto = new OrderPhoto
            {
                OrderCode = order.ConfirmationCode,
            };

            // This lock prevents race conditions when calculating photo ID/sequence
            // when multiple photos are loaded at same time

            using (await PhotosLock.LockAsync())
            {
                // Id is one past the highest id across all stored photos, while Sequence is per
                // order. For example, ids up to 40 elsewhere and this order's sequences 1 to 3
                // give Id 41 and Sequence 4. Reading and adding both happen inside the lock, so
                // concurrent calls cannot compute the same values.
                int id = Realm.All<OrderPhoto>().MaxOrDefault(p => p.Id, 0) + 1;
                int sequence = order.Photos.MaxOrDefault(p => p.Sequence, 0) + 1;

                localPhoto.Id = id;
                localPhoto.Sequence = sequence;

                Realm.Add(localPhoto);
                order.Photos.Add(localPhoto);
            }

            // handle unmanaged photo labels
            if (label is { IsManaged: false })
            {
                // The unmanaged label is replaced by the stored label with the same key; that
                // result is null if no such label is stored.
                label = Realm.Find<PhotoLabel>(label.Key);
            }

            // Set label
            localPhoto.Label = label;

            // By this point the photo is already in Realm and in the order, so a missing filename
            // throws with the record left in place and no file saved.
            if (photoStream != null)
            {
                if (filename == null)
                {
                    throw new ArgumentNullException(nameof(filename),
                        "The \"filename\" argument must be provided if a photoStream is passed");
                }

                await SaveLocalPhotoFileAsync(localPhoto, photoStream, filename);
            }

            // Set photo as main photo for newly created photo label
            if (isMainForLabel && label != null)
            {
                label.MainPhoto = localPhoto;
            }

            return localPhoto;
        }

        private async Task SaveLocalPhotoFileAsync(OrderPhoto localPhoto, Stream photoStream, string filename)
        {
            // Save photo file
            if (!Regex.IsMatch(filename, @"\.jpg$", RegexOptions.IgnoreCase))
            {
                filename += ".jpg";
            }

            // The relative form, under the order-code folder, is the one stored on the photo.
            string photoFilePath = Path.Combine(localPhoto.OrderCode,
                filename);
            string fullPhotoFilePath = Path.Combine(
                fileSystem.PrivatePhotosDirectory,
                photoFilePath);

            Directory.CreateDirectory(Path.GetDirectoryName(fullPhotoFilePath));

            using (await PhotosLock.LockAsync())
            {
                // Renames "a.jpg" to "a-2.jpg", then "a-3.jpg", until the name is unused. A name
                // already ending in digits, such as "scan-7.jpg", continues as "scan-8.jpg". If
                // the digits overflow int, TryParse fails and the whole suffix becomes "-2", so
                // "a-99999999999.jpg" turns into "a-2.jpg".
                while (File.Exists(fullPhotoFilePath))
                {
                    // Rename if this file already exists
                    fullPhotoFilePath = Regex.Replace(fullPhotoFilePath, @"(?<Sequence>-\d+)?(?<Extension>\.jpg)$",
                        match =>
                        {
                            var extension = match.Groups["Extension"].Value;

                            if (match.Groups["Sequence"].Success
                                && int.TryParse(match.Groups["Sequence"].Value.Trim('-'),
                                    out int seq))
                            {
                                return $"-{++seq}{extension}";
                            }

                            return $"-2{extension}";
                        },
                        RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
                    // The relative path is rebuilt from the new file name so the stored path
                    // matches the renamed file.
                    photoFilePath = Path.Combine(localPhoto.OrderCode, Path.GetFileName(fullPhotoFilePath));
                }
            }

            // The lock has already been released here, so it covers only choosing the name, not
            // writing the file.
            await using (FileStream fileStream = File.OpenWrite(fullPhotoFilePath))
            {
                await photoStream.CopyToAsync(fileStream);
            }

            // Local photos use the relative path as ImageSource, whereas remote photos get a URL.
            localPhoto.FilePath = photoFilePath;
            localPhoto.ImageSource = photoFilePath;

            // The thumbnail reads the file just written, so this call must follow both the write
            // and the FilePath assignment.
            await GeneratePhotoThumbAsync(localPhoto);
        }

        /// <summary>
        /// Order matters: the label change reads the photo's OrderCode and Label, and Realm.Remove
        /// comes last because a removed Realm object can no longer be read.
        /// </summary>
        public void DeletePhoto(OrderPhoto photo)
        {
            // Unset label for photo
            ChangePhotoLabel(photo, null);

            // Detach gallery bindings
            photo.Order?.Photos.Remove(photo);

            // Delete files, if present
            string photosDir = fileSystem.PrivatePhotosDirectory;

            // Stored paths are relative and get joined with the private directory. An empty path,
            // as on remote-only photos, skips the file deletion.
            if (!photo.FilePath.IsNullOrEmpty())
            {
                FileUtility.TryDelete(Path.Combine(photosDir, photo.FilePath));
            }

            if (!photo.ThumbFilePath.IsNullOrEmpty())
            {
                FileUtility.TryDelete(Path.Combine(photosDir, photo.ThumbFilePath));
            }

            // Delete photo from Realm
            Realm.Remove(photo);
        }

        public void ChangePhotoLabel(OrderPhoto photo, PhotoLabel label)
        {
            // The old label, and whether this photo is its main photo, are captured before
            // photo.Label is changed below.
            Order labeledOrder = Realm.Find<Order>(photo.OrderCode);
            PhotoLabel existingLabel = labeledOrder?
                .PhotoLabels
                .SingleOrDefault(l => l.Id == photo.Label?.Id);
            bool isMainPhotoInLabel = existingLabel?.MainPhoto?.Id == photo.Id;

            // Detach photo from label
            if (label == null)
            {
                photo.Label = null;
            }
            else
            {
                // Attach photo to selected label
                if (!label.IsManaged)
                {
                    label = Realm.Find<PhotoLabel>(label.Key);
                }

                photo.Label = label;

                // The new label takes this photo as its main only if it has none.
                if (label.MainPhoto == null)
                {
                    label.MainPhoto = photo;
                }
            }

            // Select new main photo for existing label
            if (isMainPhotoInLabel)
            {
                // The old label's main photo is replaced by its lowest-sequence photo, or by null
                // when FirstOrDefault finds none.
                var mainPhoto = existingLabel.Photos
                    .OrderBy(p => p.Sequence)
                    .FirstOrDefault();

                existingLabel.MainPhoto = mainPhoto;
            }
        }

        public async Task GeneratePhotoThumbAsync(OrderPhoto photo)
        {
            // Example: FilePath "ABC/a.jpg" gives the thumbnail path "ABC/a_thumb.jpg".
            string localDir = Path.GetDirectoryName(photo.FilePath);
            string originalName = Path.GetFileNameWithoutExtension(photo.FilePath);
            string extension = Path.GetExtension(photo.FilePath);

            string thumbPath = Path.Combine(localDir, $"{originalName}_thumb{extension}");

            string fullFilePath = Path.Combine(fileSystem.PrivatePhotosDirectory, photo.FilePath);
            string fullThumbPath = Path.Combine(fileSystem.PrivatePhotosDirectory, thumbPath);

            // Reading and resizing run on the thread pool; FileMode.Create overwrites any earlier
            // thumbnail file.
            await Task.Run(async () =>
            {
                await using FileStream originalStream = File.OpenRead(fullFilePath);
                await using FileStream thumbStream = File.Open(fullThumbPath, FileMode.Create, FileAccess.Write, FileShare.None);

                await using Stream processedStream = await ImageUtility.ResizeAndOrientImageAsync(originalStream, 256, 95);
                await processedStream.CopyToAsync(thumbStream);
                await thumbStream.FlushAsync();
            });

            // The thumbnail paths are set only after the file is written, so if the task throws
            // they keep their previous values.
            photo.ThumbFilePath = thumbPath;
            photo.ThumbImageSource = thumbPath;
        }
    }
}
