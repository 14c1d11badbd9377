/*
 * Runs device checks whose device folder and time zone come from environment variables, and puts
 * each variable back in a finally block. The photo test builds a large JPEG and a location fix in
 * a temporary device folder, takes the picture through the camera plugin, writes the fix into it
 * and resizes and orients it. It then reads back the size, GPS position and orientation. The
 * time-zone test reads an embedded settings file under a zone ahead of UTC, and both classes share
 * one non-parallel collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IO;
using Gallelio.InspectR.Utility;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Xamarin.Essentials;
using Xunit;
using Directory = System.IO.Directory;

namespace InspectR.Tests
{
    /// <summary>The device folder is set through the environment, so these run alone.</summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }

    [Collection("Device")]
    public class PhotoDeviceTests
    {
        /// <summary>A picture in the device folder's camera/ is taken with the fix of location.txt and stored shrunk, upright and with that position in its EXIF.</summary>
        [Fact]
        public async Task PhotoIsTakenFromTheDeviceFolderWithItsLocation()
        {
            // A new temporary folder, set before any device call, so the camera and geolocation
            // see only these files.
            var device = Directory.CreateTempSubdirectory().FullName;
            var before = Environment.GetEnvironmentVariable("INSPECTR_DEVICE_DIR");
            Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", device);
            MediaFile photo = null;
            try
            {
                // The assertion expects the short side scaled to 1600 and the long side in
                // proportion: 3000 × 1600 / 2000 = 2400.
                using (var bitmap = new SKBitmap(3000, 2000))
                using (var file = File.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(device, "camera")).FullName, "shot.jpg")))
                    bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
                File.WriteAllText(Path.Combine(device, "location.txt"), "48.7525 -122.5");

                var location = await Geolocation.GetLocationAsync(new GeolocationRequest());
                photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Name = "A1_Front", Location = location.ToMediaLocation() });
                await using var taken = photo.GetStream();
                await using var located = await ImageUtility.InjectLocationAsync(taken, location);
                await using var stored = await ImageUtility.ResizeAndOrientImageAsync(located, 1600, 100);

                var exif = ImageMetadataReader.ReadMetadata(stored);
                // Reading the metadata moves the stream, so it is rewound before decoding.
                stored.Seek(0, SeekOrigin.Begin);
                using var image = SKBitmap.Decode(stored);
                Assert.Equal((2400, 1600), (image.Width, image.Height));
                // Degrees, minutes and seconds written as floats keep the position to about a metre.
                var position = exif.OfType<GpsDirectory>().Single().GetGeoLocation();
                Assert.Equal((48.7525, -122.5), (Math.Round(position.Latitude, 5), Math.Round(position.Longitude, 5)));
                // EXIF orientation 1 means the stored pixels are already upright.
                Assert.Equal(1, exif.OfType<ExifIfd0Directory>().Single().GetInt32(ExifDirectoryBase.TagOrientation));
            }
            finally
            {
                Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", before);
                // The taken photo's file is removed only if the camera returned one.
                if (photo != null)
                    File.Delete(photo.Path);
            }
        }
    }

    /// <summary>The phone's time zone is set through the environment (TZ), so these run alone too.</summary>
    [Collection("Device")]
    public class DeviceTimeZoneTests
    {
        [Fact]
        public void TheEmbeddedSettingsFileIsReadWholeEachTimeInAZoneAheadOfUtc()
        {
            var before = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // TimeZoneInfo caches the local zone, so the cache is cleared after TZ changes and
            // again after it is restored.
            TimeZoneInfo.ClearCachedData();
            try
            {
                var file = new ManifestStreamFileProvider(typeof(ImageUtility).Assembly).GetFileInfo("appsettings.json");

                Assert.Equal(DateTimeOffset.MinValue, file.LastModified);
                // Two reads check that each CreateReadStream gives the whole file again.
                for (var read = 0; read < 2; read++)
                {
                    using var reader = new StreamReader(file.CreateReadStream());
                    Assert.Contains("\"BaseUrl\"", reader.ReadToEnd());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", before);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
