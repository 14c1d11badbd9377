using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.Hardware;
using Android.Hardware.Biometrics;
using Gallelio.InspectR.Droid.Services;
using Gallelio.InspectR.Droid.Utility;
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

                Assert.Equal(new[] { Path.Combine(device, "gallery", "A1_Front.jpg") }, Directory.GetFiles(Path.Combine(device, "gallery")));
                Assert.Equal(photo, File.ReadAllBytes(Path.Combine(device, "gallery", "A1_Front.jpg")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", before);
            }
        }

        /// <summary>The token the prompt helper seals at enrolment opens, after a finger, with the fingerprint helper's
        /// cipher made from the saved IV: both helpers use the one keystore key.</summary>
        [Fact]
        public void TokenSealedAtEnrolmentOpensWithTheSavedIv()
        {
            var before = Environment.GetEnvironmentVariable("INSPECTR_DATA_DIR");
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
            try
            {
                var sealing = new BiometricPromptCryptoObjectHelper().CreateCryptoObjectEncrypt();
                var sealedToken = WithFinger(sealing.Cipher).DoFinal(Encoding.UTF8.GetBytes("server-token"));

                var opening = new FingerprintManagerCompatCryptoObjectHelper().CreateCryptoObjectDecrypt(sealing.Cipher.GetIV());

                Assert.Equal("server-token", Encoding.UTF8.GetString(WithFinger(opening.Cipher).DoFinal(sealedToken)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", before);
            }
        }

        private static Javax.Crypto.Cipher WithFinger(Javax.Crypto.Cipher cipher)
        {
            var callback = new PromptCallback();
            new BiometricPrompt.Builder(null).SetTitle("Fingerprint").Build()
                .Authenticate(new BiometricPrompt.CryptoObject(cipher), new Android.OS.CancellationSignal(), new InlineExecutor(), callback);
            FingerprintSensor.Finger(true);
            return callback.Result.CryptoObject.Cipher;
        }

        private sealed class InlineExecutor : Java.Lang.Object, Java.Util.Concurrent.IExecutor
        {
            public void Execute(Java.Lang.IRunnable command) => command.Run();
        }

        private sealed class PromptCallback : BiometricPrompt.AuthenticationCallback
        {
            public BiometricPrompt.AuthenticationResult Result { get; private set; }

            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result) => Result = result;
        }
    }
}
