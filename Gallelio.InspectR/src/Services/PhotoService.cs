/*
 * Captures, imports and uploads inspection photos for orders, with each step shown through alerts
 * and activity dialogs on the calling page. Camera capture checks the camera and gets a location
 * no older than five minutes, or asks for a fresh fix. It then writes that location into the
 * image, copies the image to the device gallery, resizes it and attaches it to the order inside a
 * Realm write. Gallery import checks permissions, then resizes and attaches each picked photo
 * inside one write, counting unsupported files as skipped. Uploads gather not-yet-uploaded photos
 * by id, re-find each in its own Realm instance, send it, mark it uploaded and delete its local
 * files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Api.Responses.Photos;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Abstract.Permissions;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.UI.Pages;
using Gallelio.InspectR.Utility;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Gallelio.InspectR.Services
{
    /// <summary>
    /// Holds no mutable state of its own; every dependency arrives through the constructor and is
    /// kept in a read-only private property.
    /// </summary>
    public class PhotoService
    {
        /// <summary>
        /// Unwraps both options objects once here, so the stored ApiOptions and DataOptions values
        /// are used for the whole life of the service.
        /// </summary>
        public PhotoService(
            IOptions<ApiOptions> apiOptions,
            AppPreferencesService appPreferences,
            IOptions<DataOptions> dataOptions,
            IDeviceMediaService deviceMediaService,
            FileSystemService fileSystemService,
            PhotosApi photosApi,
            PhotosRepository photosRepo,
            IPhotoGalleryPermission photoGalleryPermission)
        {
            ApiOptions = apiOptions.Value;
            AppPreferences = appPreferences;
            DataOptions = dataOptions.Value;
            DeviceMediaService = deviceMediaService;
            FileSystemService = fileSystemService;
            PhotosApi = photosApi;
            PhotosRepo = photosRepo;
            PhotoGalleryPermission = photoGalleryPermission;
        }

        private ApiOptions ApiOptions { get; }
        private AppPreferencesService AppPreferences { get; }
        private DataOptions DataOptions { get; }
        private IDeviceMediaService DeviceMediaService { get; }
        private FileSystemService FileSystemService { get; }
        private PhotosApi PhotosApi { get; }
        private PhotosRepository PhotosRepo { get; }
        private IPhotoGalleryPermission PhotoGalleryPermission { get; }

        /// <summary>
        /// Returns true only when a photo was taken and attached. Camera missing, location
        /// disabled, unsupported or unresolved, user cancel, denied permission and unsupported
        /// format all return false, and every one of these except cancel shows an alert. Other
        /// exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> TakePhotoAsync(Order order, PhotoLabel label, Page currentPage)
        {
            try
            {
                // Disables the page to block repeated taps while setup runs; the finally block
                // re-enables it on every exit, including exceptions not caught here.
                currentPage.IsEnabled = false;

                // This could take a while to execute, so let's perform whatever time consuming setup tasks we can while waiting.                
                string filename = label == null ?
                    $"{order.ConfirmationCode}_{DateTime.Now:yyyyMMdd_HHmmss}" :
                    $"{order.ConfirmationCode}_{label.GroupName.MakeSafeForFilename()}_{label.Name.MakeSafeForFilename()}_{DateTime.Now:yyyyMMdd_HHmmss}";

                // VALIDATE THAT CAMERA IS AVAILABLE ------------------------------------------------------

                if (!(await CrossMedia.Current.Initialize()) ||
                    !CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Re-enabled before the alert rather than left to the finally block, so the
                    // page is usable again while the alert is open; the other failure branches do
                    // the same.
                    currentPage.IsEnabled = true;
                    await currentPage.DisplayAlert(
                        "Camera Unavailable",
                        "The camera could not be accessed. Please verify that you have granted permissions to use the camera, and that it is not in use by another app.",
                        "OK");
                    return false;
                }

                // GET CURRENT LOCATION -------------------------------------------------------------------

                Xamarin.Essentials.Location currentLocation = null;
                // Set only by the two catches below; any other exception from the location calls
                // escapes this method.
                int locationError = 0; // 0 == none, 1 == location disabled, 2 == location unavailable

                try
                {
                    currentLocation = await Geolocation.GetLastKnownLocationAsync();

                    // A cached fix is reused when it is at most five minutes old. For example, a
                    // fix from 3 minutes ago is kept, while one from 6 minutes ago triggers a
                    // fresh request with a 10 second timeout shown under an activity message.
                    if (currentLocation == null ||
                        (DateTimeOffset.Now - currentLocation.Timestamp).TotalMinutes > 5)
                    {
                        currentLocation = await currentPage.WithActivityMessageAsync(
                            "Acquiring location...",
                            () => Geolocation.GetLocationAsync(new GeolocationRequest { Timeout = TimeSpan.FromSeconds(10) }));
                    }
                }
                catch (FeatureNotEnabledException)
                {
                    locationError = 1;
                }
                catch (FeatureNotSupportedException)
                {
                    locationError = 2;
                }

                // A value of 0 matches no case and falls through, leaving the null check below to
                // catch a lookup that produced no location.
                switch (locationError)
                {
                    case 1:
                        currentPage.IsEnabled = true;
                        await currentPage.DisplayAlert(
                            "Location Unavailable",
                            "Your device's location services are disabled. Please enable location services to capture photos.",
                            "OK");
                        return false;
                    case 2:
                        currentPage.IsEnabled = true;
                        await currentPage.DisplayAlert(
                            "Location Unavailable",
                            "Your device does not support location services, which are required to capture photos using this app.",
                            "OK");
                        return false;
                }

                // Reached when neither the cached nor the fresh lookup produced a location, for
                // example when the fresh request returned nothing within its timeout.
                if (currentLocation == null)
                {
                    currentPage.IsEnabled = true;
                    await currentPage.DisplayAlert(
                        "Could Not Acquire Location",
                        "Your current location could not be determined. Please ensure that you have a strong GPS and/or cellular signal," +
                            "and that location services are enabled on your device.",
                        "OK");
                    return false;
                }

                // CAPTURE/SAVE THE PHOTO TO SYSTEM GALLERY AND PRIVATE STORAGE ---------------------------

                try
                {
                    // The lambda's bool becomes this method's result; the two catches below handle
                    // a permission failure during capture and an unsupported-format failure raised
                    // while processing the image.
                    return await currentPage.WithActivityMessageAsync<bool>(
                        "Loading photo...",
                        async () =>
                        {
                            // Disposed when the lambda ends, after the streams derived from it,
                            // because using declarations dispose in reverse order: resizedStream,
                            // photoStream, originalStream, then photoTaken.
                            using var photoTaken = await CrossMedia.Current.TakePhotoAsync(
                                new StoreCameraMediaOptions
                                {
                                    Name = filename,
                                    AllowCropping = false,
                                    DefaultCamera = CameraDevice.Rear,
                                    Location = currentLocation.ToMediaLocation(),
                                    RotateImage = false,
                                    SaveMetaData = false
                                }
                            );

                            // A null result means no photo came back, as when the user leaves the
                            // camera without shooting; false is returned without any alert.
                            if (photoTaken == null)
                            {
                                return false;
                            }

                            // MUST COPY STREAM; WE CANNOT REFERENCE ANDROID OR IOS IMPLEMENTATION OF SAME STREAM OBJECT FROM MULTIPLE SERVICES
                            // iOS WILL THROW "SYSTEM.OBJECTDISPOSEDEXCEPTION" AND Android WILL CEASE SAVING PHOTOS TO GALLERY!
                            await using var originalStream = photoTaken.GetStream();

                            // INJECT LOCATION ON ORIGINAL PHOTO
                            // IOS DOES *NOT* ADD EXIF LOCATION TO IMAGE BY DEFAULT WHEN ITS ROTATED!
                            // ALSO, THE EXIF INFORMATION IS STRIPPED FROM THE ORIGINAL SOURCE WHEN SETTING IMAGE ROTATION TO ANYTHING OTHER THAN '0'.            
                            await using var photoStream = await ImageUtility.InjectLocationAsync(originalStream, currentLocation);

                            // SAVE TO GALLERY -----------------------------------------------------------------------            
                            try
                            {
                                // Gallery failures are logged and swallowed, so the photo is still
                                // resized and attached to the order.
                                await DeviceMediaService.SavePhotoToGalleryAsync(photoStream, filename + ".jpg");
                            }
                            catch (Exception ex)
                            {
                                // BAD: Unhandled exception from Android when saving to system gallery.
                                // If this exception gets thrown, photos are no longer saved to the system gallery (but they are saved to private storage).
                                Log.Error("Error saving photo to device gallery:");
                                Log.Error(ex.ToString());
                            }

                            // RESIZE SIZE PHOTO ---------------------------------------------------------------------
                            photoStream.Seek(0, SeekOrigin.Begin);
                            // The gallery save may have moved photoStream's position, so it is
                            // rewound on the line above before resizing. The arguments 1600 and
                            // 100 are the same ones used for gallery imports.
                            await using var resizedStream = await ImageUtility.ResizeAndOrientImageAsync(photoStream, 1600, 100);

                            // SAVE PHOTO TO LOCAL STORAGE -----------------------------------------------------------
                            var shouldBeMain = label != null && label.MainPhoto == null;
                            // shouldBeMain is true only for a labelled photo whose label has no
                            // main photo yet, so the first capture for such a label is attached as
                            // its main photo. The attach runs inside a Realm write because it
                            // changes persisted objects.
                            await PhotosRepo.Realm.WriteTask(() => PhotosRepo.AttachPhotoAsync(order, label, shouldBeMain, resizedStream, filename));
                            // Requests a full collection across all generations once the image
                            // work for this capture is done.
                            GC.Collect(GC.MaxGeneration);

                            return true;
                        });
                }
                catch (MediaPermissionException mex)
                {
                    // On iOS, Essentials will throw if it's unable to get permissions to access camera
                    Log.Error("Camera permissions were denied");
                    // Follows the same pattern as the early returns: log, re-enable the page,
                    // alert, then return false.
                    Log.Error(mex.ToString());
                    currentPage.IsEnabled = true;
                    await currentPage.DisplayAlert(
                        "Camera Permissions Required",
                        "Permission to access the camera was denied. Please ensure that you have granted the app permissions to use the camera.",
                        "OK");
                    return false;
                }
                catch (UnsupportedImageFormatException)
                {
                    // No log is written for an unsupported format; the user only sees the alert.
                    currentPage.IsEnabled = true;
                    await currentPage.DisplayAlert(
                        "Photo Not Added",
                        "The photo taken was unable to be added because it was in an unknown or unsupported format.",
                        "OK");
                    return false;
                }
            }
            finally
            {
                // Runs after every return above, including the success path, so this method never
                // leaves the page disabled.
                currentPage.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the photos actually attached. The result is empty when the gallery is
        /// unavailable, permission is refused, or nothing was picked. It is the ConcurrentBag
        /// itself, so its order need not match the pick order. Unlike TakePhotoAsync, this method
        /// does not disable the page.
        /// </summary>
        public async Task<IEnumerable<OrderPhoto>> AddPhotosFromGalleryAsync(Order order, Page currentPage, PhotoLabel label = null)
        {
            // VALIDATE THAT GALLERY IS AVAILABLE -------------------------------------------------------------

            if (!(await CrossMedia.Current.Initialize()) ||
                !CrossMedia.Current.IsPickPhotoSupported)
            {
                Log.Activity(nameof(PhotoService), "User attempted to add photos from gallery, but could not access gallery");

                await currentPage.DisplayAlert(
                    "Photo Gallery Unavailable",
                    "The photo gallery could not be accessed. Please verify that you have granted permissions for the app to access media and other files.",
                    "OK");

                return Enumerable.Empty<OrderPhoto>();
            }

            Log.Activity(nameof(PhotoService), "About to add photos from gallery");

            // VERIFY PERMISSIONS ARE GRANTED FOR ANDROID & WINDOWS -------------------------------------------

            var status = await PhotoGalleryPermission.CheckStatusAsync();
            // A request is made only when the check did not already report Granted, and its result
            // replaces status.
            if (status != PermissionStatus.Granted)
            {
                status = await PhotoGalleryPermission.RequestAsync();
            }

            // FORCE PHOTO PERMISSIONS FOR IOS ----------------------------------------------------------------
            // Essentials does not currently support iOS Limited Photos so we force-check iOS directly instead.
            // Essentials returns PermissionStatus.Unknown because iOS "Limited Photos" spews an existing unhandled exception.
            // The underlying plugin dependency handles Limited too.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS a true result overrides whatever status Essentials reported. A false
                // result leaves the Essentials status in place, so that status still decides.
                if (await DeviceMediaService.VerifyPhotoPermissionsAsync(reverifyLimited: false))
                {
                    status = PermissionStatus.Granted;
                }
            }

            // -------------------------------------------------------------------------------------------------

            if (status != PermissionStatus.Granted)
            {
                // DisplayAlert returns true for the accept button, here "Open Settings", which
                // opens the app's settings page. Either choice ends with an empty result.
                if (await currentPage.DisplayAlert(
                    "Gallery Access Denied",
                    "The application was denied access to your photo gallery. In order to attach photos to orders from your photo gallery, you will need to allow " +
                        "the app to access your photos in your phone's settings app.",
                    "Open Settings",
                    "OK"))
                {
                    AppInfo.ShowSettingsUI();
                }

                return Enumerable.Empty<OrderPhoto>();
            }

            // OPEN GALLERY AND ADD PHOTOS --------------------------------------------------------------

            var addedPhotos = new ConcurrentBag<OrderPhoto>();
            // Incremented with Interlocked because the per-photo callbacks below may run
            // concurrently; the same reason applies to the ConcurrentBag above.
            var skippedPhotos = 0;

            // Necessary for storing a mutable/non-concurrent instance outside of the parallel loop later on
            // Because our parallel iterator chunks are being grouped into IEnumerables,
            // we store it as a List first to remove the reliance on the lazy enumerable
            List<MediaFile> pickedPhotos = await CrossMedia.Current.PickPhotosAsync(
                new PickMediaOptions
                {
                    RotateImage = false,
                    SaveMetaData = false
                },
                new MultiPickerOptions
                {
                    AlbumSelectTitle = "Pick Photos for Order",
                    DoneButtonTitle = "Add"
                });

            // Covers both a null list and an empty one; the still-empty bag is returned.
            if (pickedPhotos.IsNullOrEmpty())
            {
                // Cancelled or failure to return photos
                // Note: UWP does not handle CancellationToken, so this check wouldn't be reached there
                return addedPhotos;
            }

            // This overload passes the dialog into the lambda, so the per-photo callbacks can
            // update its title and progress.
            await currentPage.WithActivityMessageAsync(
                "Loading photos...",
                async dialog =>
                {
                    // The whole batch, including every attach, runs inside a single WriteTask call
                    // rather than one write per photo.
                    await PhotosRepo.Realm.WriteTask(async () =>
                    {
                        Log.Activity(nameof(PhotoService), $"Adding {pickedPhotos.Count} photos to order \"{order.ConfirmationCode}\" from device gallery");

                        var completed = 0;

                        // Each pair is deconstructed into a sortOrder and its photo; only the pair
                        // whose sortOrder is 0 can become the label's main photo.
                        await pickedPhotos.Pairs().ForEachAsync(async pair =>
                        {
                            var (sortOrder, photo) = pair;

                            try
                            {
                                await using var originalStream = photo.GetStream();
                                await using var resizedStream = await ImageUtility.ResizeAndOrientImageAsync(originalStream, 1600, 100);

                                // Resizing happens before this switch, and the attach below then
                                // runs on the UI thread.
                                await AsyncHelper.SwitchToUIThreadAsync();

                                // Gallery photos keep the picked file's own name, whereas camera
                                // photos get a generated name from the confirmation code, label
                                // and time.
                                string fileName = System.IO.Path.GetFileName(photo.Path);
                                // For example, picking three photos for a label with no main photo
                                // makes only the first, with sortOrder 0, the main photo. With
                                // label null, none of them are.
                                var shouldBeMain = label != null && label.MainPhoto == null && sortOrder == 0;
                                OrderPhoto orderPhoto = await PhotosRepo.AttachPhotoAsync(order, label, shouldBeMain, resizedStream, fileName);

                                addedPhotos.Add(orderPhoto);
                            }
                            catch (UnsupportedImageFormatException)
                            {
                                // An unsupported file is counted and skipped. Any other exception
                                // is not caught here, although the finally block still updates
                                // progress and disposes the photo.
                                Interlocked.Increment(ref skippedPhotos);
                            }
                            finally
                            {
                                void CallBack()
                                {
                                    // The counter is incremented inside the main-thread callback,
                                    // so the counts follow the order in which callbacks run.
                                    int currentCompleted = Interlocked.Increment(ref completed);
                                    // For example, with 4 picked photos the third completion gives
                                    // 3 * 100.0 / 4 = 75 percent and the title "Loading photos...
                                    // 3/4".
                                    int percentComplete = (int)((currentCompleted * 100.0) / pickedPhotos.Count);
                                    dialog.Title = $"Loading photos... {currentCompleted}/{pickedPhotos.Count}";
                                    dialog.PercentComplete = percentComplete;
                                }

                                // Posted to the main thread because the dialog's title and
                                // progress are UI state.
                                Device.BeginInvokeOnMainThread(CallBack);

                                // Every picked MediaFile is disposed once processed, whether its
                                // attach succeeded or failed.
                                photo.Dispose();
                            }
                        });

                        // Try to squash the memory used in this Task.
                        GC.Collect(GC.MaxGeneration);
                    });
                });

            // Shown after the activity dialog has finished; it counts only format failures, not
            // other errors.
            if (skippedPhotos > 0)
            {
                await currentPage.DisplayAlert(
                    $"{skippedPhotos} Skipped",
                    $"{skippedPhotos} photos were not added because they were in an unknown or unsupported format.",
                    "OK");
            }

            return addedPhotos;
        }

        /// <summary>
        /// After the user confirms, adds label.RequiredCount copies of the embedded no-photo image,
        /// each flagged IsSystemImage. Declining adds nothing, and both order and label must be
        /// non-null.
        /// </summary>
        public async Task AddUnavailablePhotoAsync(Order order, PhotoLabel label, Page currentPage)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }
            if (label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            // For example, RequiredCount 3 gives the plural wording, "add "Unavailable" photos…
            // unable to acquire photos", while 1 or less gives the singular wording.
            var countVerbiage = label.RequiredCount > 1 ? "\"Unavailable\" photos" : "an \"Unavailable\" photo";
            var photosVerbiage = label.RequiredCount > 1 ? "photos" : "a photo";

            if (!await currentPage.DisplayAlert(
                "Add Unavailable Photo",
                $"Do you want to add {countVerbiage} for this label to indicate that you were unable to acquire {photosVerbiage} for it?",
                "Yes",
                "No"))
            {
                return;
            }

            await PhotosRepo.Realm.WriteTask(async () =>
            {
                // With RequiredCount 0 or less the loop adds nothing. The index suffix
                // (Unavailable1, Unavailable2 and so on) keeps filenames distinct even when every
                // timestamp falls in the same second.
                for (int i = 0; i < label.RequiredCount; i++)
                {
                    var filename = $"{order.ConfirmationCode}_{label.GroupName.MakeSafeForFilename()}_{label.Name.MakeSafeForFilename()}_Unavailable{i + 1}_{DateTime.Now:yyyyMMdd_HHmmss}";
                    
                    // Use no photo image file
                    await using var photoStream = GetType().Assembly.GetManifestResourceStream("Gallelio.InspectR.Assets.no_photo.jpg");
                    // Re-read on each pass, so the result follows whatever the previous attach in
                    // this loop did to label.MainPhoto.
                    var shouldBeMain = label.MainPhoto == null;
                    var savedPhoto = await PhotosRepo.AttachPhotoAsync(order, label, shouldBeMain, photoStream, filename);
                    // Set on the returned object inside the same write, so the flag is stored
                    // together with the new photo.
                    savedPhoto.IsSystemImage = true;                    
                }
            });

            // Refreshes the realm only after the write has completed.
            await PhotosRepo.Realm.RefreshAsync();
        }

        /// <summary>
        /// The menu of a photo label: take a photo, add from the gallery or add "unavailable" placeholders, and view
        /// the photo when the label has one (orderPhoto may be null). Cancel does nothing.
        /// </summary>
        public async Task ShowPhotoMenuAsync(Page page, Order order, PhotoLabel label, OrderPhoto orderPhoto)
        {
            // The action sheet returns the chosen button's text, so the switch below can match on
            // these same constants.
            const string view = "View Photo", take = "Take Photo", gallery = "Add from Gallery", unavailable = "Add Unavailable Photo";
            var buttons = orderPhoto == null ? new[] { take, gallery, unavailable } : new[] { view, take, gallery, unavailable };

            // The label's name is used as the sheet title. The results of the three add methods
            // are ignored, since each one reports its own failures to the user.
            switch (await page.DisplayActionSheet(label.Name, "Cancel", null, buttons))
            {
                case view:
                    await page.Navigation.PushAsync(new PhotoDetailsPage { Order = order, SelectedPhoto = orderPhoto });
                    break;
                case take:
                    await TakePhotoAsync(order, label, page);
                    break;
                case gallery:
                    await AddPhotosFromGalleryAsync(order, page, label);
                    break;
                case unavailable:
                    await AddUnavailablePhotoAsync(order, label, page);
                    break;
            }
        }

        /// <summary>
        /// Returns false only when the data warning is enabled, no WiFi profile is active and the
        /// user picks Cancel. If either of the first two conditions fails, no alert is shown and
        /// the method returns true.
        /// </summary>
        public async Task<bool> ConfirmUploadIfNeededAsync(Page currentPage)
        {
            if (AppPreferences.ShowDataUsageWarning &&
                !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi) &&
                !await currentPage.DisplayAlert(
                    "Data Warning",
                    "You are about to upload photos over a cellular data network. This may incur data charges from your cell carrier. " +
                        "Do you want to continue uploading?\n\nThis warning can be disabled in Settings.",
                    "Upload Anyways",
                    "Cancel"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates its arguments, takes a snapshot of the not-yet-uploaded photos, then hands
        /// them to UploadPhotosAsync. An order with nothing left to upload yields a result with
        /// zero photos and zero successes.
        /// </summary>
        public Task<PhotoUploadResult> UploadOrderPhotosAsync(Order order, Page currentPage)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }
            if (currentPage == null)
            {
                throw new ArgumentNullException(nameof(currentPage));
            }

            var unuploadedPhotos = order.Photos
                .Where(p => !p.HasBeenUploaded)
                .ToList(); // Lock-in the photos we're going to upload, so they can't add more while we're uploading.

            Log.Activity(nameof(PhotoService), $"User is uploading {unuploadedPhotos.Count} photos for order \"{order.ConfirmationCode}\"");

            return UploadPhotosAsync(unuploadedPhotos, currentPage);
        }

        public Task<PhotoUploadResult> UploadBulkPhotosAsync(IEnumerable<Order> orders, Page currentPage)
        {
            if (orders == null)
            {
                throw new ArgumentNullException(nameof(orders));
            }
            if (currentPage == null)
            {
                throw new ArgumentNullException(nameof(currentPage));
            }

            // Materialized once, so the orders are enumerated only a single time for both the
            // photo query and the log line.
            var orderList = orders.ToList();

            var unuploadedPhotos = orderList
                .SelectMany(order => order.Photos.Where(p => !p.HasBeenUploaded))
                .ToList(); // Lock-in the photos we're going to upload, so they can't add more while we're uploading.

            Log.Activity(nameof(PhotoService), $"User is uploading {unuploadedPhotos.Count} photos for orders: " + string.Join(", ", orderList.Select(o => o.ConfirmationCode)));

            return UploadPhotosAsync(unuploadedPhotos, currentPage);
        }

        /// <summary>
        /// Works from ids rather than the passed objects, re-finding each photo in a realm instance
        /// obtained for that upload, since Realm objects belong to the instance that loaded them.
        /// </summary>
        private async Task<PhotoUploadResult> UploadPhotosAsync(IList<OrderPhoto> photos, Page currentPage)
        {
            int photoCount = photos.Count;
            var result = new PhotoUploadResult { TotalPhotos = photoCount };
            var completed = 0;

            var photoIds = photos.Select(p => p.Id).ToList();
            // Collects failures from the concurrent upload callbacks; its count is later used to
            // work out the number of successes.
            var exceptions = new ConcurrentBag<Exception>();
            // Keeps the two Log.Error lines of one failure together, so concurrent failures do not
            // interleave in the log.
            var logLock = new object();

            await currentPage.WithActivityMessageAsync($"Uploading photos...0/{photoCount} complete", async (dialog) =>
            {
                await photoIds.ForEachAsync(5, async (photoId) =>
                {
                    await Dependency.For<RealmProvider>().WithInstanceAsync(async realm =>
                    {
                        // A photo deleted after the snapshot was taken comes back null and is
                        // recorded as a failure through the throw below.
                        var photo = realm.Find<OrderPhoto>(photoId);

                        try
                        {
                            if (photo == null)
                            {
                                throw new ApplicationException($"Could not find photo \"{photoId}\" in the system.");
                            }

                            UploadImageResponseModel imageResult = await PhotosApi.UploadPhotoAsync(photo);
                            
                            // An unsuccessful response is turned into an exception, so it goes
                            // through the same logging and counting path as a thrown error.
                            if (!imageResult.Success)
                            {
                                throw new ApiCallException($"Unknown error occurred while uploading {System.IO.Path.GetFileName(photo.FilePath)}");
                            }
                            
                            // Local changes are written only after the server reports success, so
                            // a failed upload leaves the photo marked as not uploaded and its
                            // files in place.
                            realm.Write(() =>
                            {
                                photo.HasBeenUploaded = true;
                                photo.BfileId = imageResult.BfileId;
                                photo.Sequence = imageResult.NewSequence;

                                // Both image sources point at the server's thumbnail route for the
                                // BfileId returned by the upload.
                                photo.ImageSource = $"{ApiOptions.BaseUrl}/{Utility.Constants.Api.Routes.ImageThumb(photo.BfileId)}";
                                photo.ThumbImageSource = photo.ImageSource;

                                // ORIG Photo - ALREADY STORED INSIDE PRIVATE STORAGE
                                string privatePhotosDir = FileSystemService.PrivatePhotosDirectory;
                                if (!photo.FilePath.IsNullOrEmpty())
                                {
                                    // FilePath holds a path relative to the private photos
                                    // directory, so it is combined with that directory before
                                    // deleting.
                                    FileUtility.TryDelete(System.IO.Path.Combine(privatePhotosDir, photo.FilePath));
                                    // We can no longer reference the main image once it has been deleted, we should
                                    // rely on the server backing image from here on out until we can sync a new one.
                                    photo.FilePath = null;
                                }

                                // THUMB PHOTO - ALREADY STORED INSIDE PRIVATE STORAGE
                                if (!photo.ThumbFilePath.IsNullOrEmpty())
                                {
                                    // The thumbnail is handled the same way as the original: it is
                                    // deleted and its path cleared so nothing points at a missing
                                    // file.
                                    FileUtility.TryDelete(System.IO.Path.Combine(privatePhotosDir, photo.ThumbFilePath));
                                    photo.ThumbFilePath = null;
                                }
                            });
                        }
                        catch (Exception e)
                        {
                            // The photo's file path is used in the message when the photo was
                            // found, and the id otherwise.
                            lock (logLock)
                            {
                                Log.Error("Error uploading photo \"" + (photo?.FilePath ?? photoId.ToString()) + "\":");
                                Log.Error(e.ToString());
                            }

                            exceptions.Add(e);
                        }
                        finally
                        {
                            // For example, with 8 photos the sixth completion gives 6 * 100.0 / 8
                            // = 75 percent. The posted title reads completed when the callback
                            // runs, so it may show a later count than the percentage.
                            var percentComplete = (int)((Interlocked.Increment(ref completed) * 100.0) / photoCount);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialog.Title = $"Uploading photos...{completed}/{photoCount} complete";
                                dialog.PercentComplete = percentComplete;
                            });
                        }
                    });
                });
            });

            // The stored result is filled in only after every upload callback has finished.
            result.Exceptions.AddRange(exceptions);
            // completed counts failures as well as successes. For example, 10 completed with 2
            // exceptions gives 8 successful photos.
            result.SuccessfulPhotos = completed - exceptions.Count;
            result.Completed = true;

            return result;
        }
    }
}
