/*
 * Checks that the Android media service saves a photo into the gallery folder of a device whose
 * root comes from INSPECTR_DEVICE_DIR. The test points that variable at a fresh temporary folder
 * and saves a small byte array. It then expects the gallery to hold exactly that one file with
 * identical bytes. The finally block restores the variable's previous value.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Gallelio.InspectR.Droid.Services;
using Gallelio.InspectR.Options;
using Xunit;

namespace InspectR.Tests
{
    [Collection("Device")]
    public class AndroidTests
    {
        /// <summary>A photo saved to the gallery lands there whole under its name, and is no longer hidden as pending.</summary>
        [Fact]
        public async Task PhotoSavedToTheGalleryIsWholeAndShown()
        {
            var device = Directory.CreateTempSubdirectory().FullName;
            var before = Environment.GetEnvironmentVariable("INSPECTR_DEVICE_DIR");
            Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", device);
            try
            {
                var media = new AndroidDeviceMediaService(new Android.App.Activity(),
                    Microsoft.Extensions.Options.Options.Create(new DataOptions { PhotoGalleryFolder = "InspectR" }));
                var photo = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };

                await media.SavePhotoToGalleryAsync(new MemoryStream(photo), "A1_Front.jpg");

                // Comparing the whole file list, not just one name, also fails if any extra file
                // is left beside the photo.
                Assert.Equal(new[] { Path.Combine(device, "gallery", "A1_Front.jpg") }, Directory.GetFiles(Path.Combine(device, "gallery")));
                Assert.Equal(photo, File.ReadAllBytes(Path.Combine(device, "gallery", "A1_Front.jpg")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", before);
            }
        }
    }
}
