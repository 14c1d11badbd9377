/*
 * Holds the storage and crypto steps shared by both Android biometric services, leaving
 * availability and the prompt flows to subclasses. Enrollment fetches a token from the base
 * service, encrypts its UTF-8 bytes with a cipher that a successful biometric check unlocked, and
 * stores ciphertext, IV and expiry; authentication decrypts those stored bytes with a cipher built
 * from that IV. Biometrics count as enrolled only while a stored token exists, has not expired,
 * and the subclass still reports biometrics available.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gallelio.InspectR.Models.Api.Requests.Auth;
using Gallelio.InspectR.Models.Api.Responses.Auth;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Biometrics;
using Gallelio.InspectR.Utility;

namespace Gallelio.InspectR.Droid.Services.BiometricsService
{
    public abstract class AndroidBiometricsServiceBase : BiometricsServiceBase
    {
        protected const string LogTag = "Biometrics";

        /// <summary>
        /// Redeclared abstract so each sensor-specific subclass has to supply these three members.
        /// </summary>
        public abstract override Task<bool> AreBiometricsAvailableAsync();

        public abstract override Task<bool> TryEnrollAsync(string uiTitle, string uiInstructions, CancellationToken cancellationToken = default);

        public abstract override Task<(bool, string)> TryAuthenticateAsync(string uiTitle, string uiInstructions, CancellationToken cancellationToken = default);

        protected Gallelio.InspectR.Services.AuthStorage AuthStorage { get; }

        protected AndroidBiometricsServiceBase(AuthApi authApi, Gallelio.InspectR.Services.AuthStorage authStorage) : base(authApi)
        {
            AuthStorage = authStorage;
        }

        /// <summary>
        /// Reports Fingerprint whenever biometrics are available, whichever sensor type the
        /// subclass actually uses.
        /// </summary>
        public override async Task<BiometricsType> GetBiometricsTypeAsync()
        {
            if (!await AreBiometricsAvailableAsync()) return BiometricsType.Unavailable;

            return BiometricsType.Fingerprint;
        }

        public override async Task<bool> AreBiometricsEnrolledAsync()
        {
            if (!await AreBiometricsAvailableAsync()) return false;

            // Expiry is compared against local time; a token whose expiry equals the current time
            // counts as expired.
            return AuthStorage.BiometricsToken != null && AuthStorage.BiometricsTokenExpiryTime > DateTime.Now;
        }

        /// <summary>
        /// Only clears stored credentials; it neither prompts nor checks availability.
        /// </summary>
        public override async Task UnenrollAsync()
        {
            await AuthStorage.ClearBiometricsCredentialsAsync();
        }

        protected async Task<bool> HandleTryEnrollAsync(Javax.Crypto.Cipher cipher)
        {
            // Exceptions from the token request are outside the try below and reach the caller; an
            // unsuccessful result returns false with nothing stored.
            var result = await base.TryEnrollTokenAsync();
            if (!result.Success) return false;

            var tokenBytes = Encoding.UTF8.GetBytes(result.Token);

            try
            {
                // DoFinal encrypts the whole token in one call; the cipher works here because the
                // biometric check just unlocked its key.
                var encryptedToken = cipher.DoFinal(tokenBytes);
                // The IV is read after encryption and stored with the ciphertext, because the
                // decrypt cipher must be initialised with the same IV.
                var iv = cipher.GetIV();

                await AuthStorage.UpdateBiometricsTokenAsync(encryptedToken, iv, result.Expires);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure while encrypting or storing is logged and reported as false.
                Log.Error(LogTag, "An error occurred while encrypting the biometric authentication token");
                Log.Error(LogTag, ex.ToString());
                return false;
            }
        }

        protected (bool, string) HandleTryAuthenticate(Javax.Crypto.Cipher cipher)
        {
            var encryptedToken = AuthStorage.BiometricsToken;

            try
            {
                // Throws, and so returns (false, null), when the cipher's key or IV does not match
                // the stored ciphertext; on success the bytes decode back to the original UTF-8
                // token string.
                var decryptedToken = cipher.DoFinal(encryptedToken);
                var tokenString = Encoding.UTF8.GetString(decryptedToken);

                return (true, tokenString);
            }
            catch (Exception ex)
            {
                Log.Error(LogTag, "An error occurred while decrypting the biometric authentication token");
                Log.Error(LogTag, ex.ToString());

                return (false, null);
            }
        }
    }
}
