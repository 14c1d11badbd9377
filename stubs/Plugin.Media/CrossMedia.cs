// Stands in for Xam.Plugin.Media's CrossMedia: the camera "takes" the oldest image in the device folder's camera/
// (each used once: it is moved into the app's media folder, INSPECTR_DATA_DIR/media, under the asked Name), and the
// photo picker picks the images in the device folder's gallery/. Camera and storage permissions as Essentials answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();

        private class DeviceMedia : IMedia
        {
            private static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic" };

            private static string CameraFolder => DeviceFolder.Path("camera");
            private static string GalleryFolder => DeviceFolder.Path("gallery");

            private static IEnumerable<string> Images(string folder) => Directory.GetFiles(folder)
                .Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f, StringComparer.Ordinal);

            public Task<bool> Initialize() => Task.FromResult(true);

            public bool IsCameraAvailable => Directory.Exists(CameraFolder);

            public bool IsTakePhotoSupported => IsCameraAvailable;

            public bool IsPickPhotoSupported => Directory.Exists(GalleryFolder);

            /// <summary>
            /// Only options.Name is used here; cropping, rotation, camera choice, location and
            /// metadata are ignored, whereas Xam.Plugin.Media applies them to the photo it takes.
            /// </summary>
            public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (await Permissions.RequestAsync<Permissions.Camera>() != PermissionStatus.Granted)
                    throw new MediaPermissionException(nameof(Permissions.Camera));
                var shot = Images(CameraFolder).FirstOrDefault();
                if (shot == null)
                    return null; // nothing in front of the camera: the user backs out
                var folder = Directory.CreateDirectory(Path.Combine(
                    Path.GetFullPath(Environment.GetEnvironmentVariable("INSPECTR_DATA_DIR") ?? "appdata"), "media")).FullName;
                var name = options.Name ?? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}";
                var extension = Path.GetExtension(name) == "" ? ".jpg" : Path.GetExtension(name);
                name = Path.GetFileNameWithoutExtension(name);
                var path = Path.Combine(folder, name + extension);
                for (var i = 1; File.Exists(path); i++)
                    path = Path.Combine(folder, $"{name}_{i}{extension}");
                File.Copy(shot, path);
                File.Delete(shot);
                Console.WriteLine($"[camera] took {Path.GetFileName(shot)}");
                return new MediaFile(path);
            }

            public async Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options, MultiPickerOptions pickerOptions)
            {
                if (await Permissions.RequestAsync<Permissions.StorageRead>() != PermissionStatus.Granted)
                    throw new MediaPermissionException(nameof(Permissions.StorageRead));
                // Every gallery image is returned, oldest first, with nobody choosing and the
                // options ignored; Xam.Plugin.Media shows a picker and returns the user's
                // selection.
                var picked = Images(GalleryFolder).Select(f => new MediaFile(f)).ToList();
                Console.WriteLine($"[gallery] {pickerOptions?.AlbumSelectTitle}: {picked.Count} picked");
                return picked;
            }
        }
    }
}
