// Stands in for Xam.Plugin.Media's Plugin.Media.Abstractions: the media interface, the picked or taken file, the
// option classes, the location given to the camera and the permission exception.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options, MultiPickerOptions pickerOptions);
    }

    public class MediaFile : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, so GetStream still opens the file afterwards, unlike
        /// Xam.Plugin.Media's MediaFile, whose GetStream throws ObjectDisposedException once
        /// disposed.
        /// </summary>
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose() { }
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public bool? AllowCropping { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public Location Location { get; set; }
        public bool RotateImage { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public enum CameraDevice { Rear, Front }

    public class PickMediaOptions
    {
        public bool RotateImage { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class MultiPickerOptions
    {
        public string AlbumSelectTitle { get; set; }
        public string DoneButtonTitle { get; set; }
    }

    public class Location
    {
        public double Altitude { get; set; }
        public double Direction { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double Speed { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(string permission) : base($"{permission} permission was not granted") { }
    }
}
