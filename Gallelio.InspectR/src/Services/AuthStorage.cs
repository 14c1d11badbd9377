/*
 * Keeps session and biometric credentials as in-memory properties mirrored in
 * Application.Current.Properties under "Auth:" keys. Byte arrays are stored as Base64 strings and
 * decoded again at construction. Whenever the session token changes, its expiry is read from the
 * token itself. Every Update method sets the in-memory value first and then awaits
 * SavePropertiesAsync. The two Clear methods reuse those Update methods with null values, so
 * cleared keys are overwritten rather than removed.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Xamarin.Forms;

using static Gallelio.InspectR.Extensions.DictionaryExtensions;

namespace Gallelio.InspectR.Services
{
    /// <summary>
    /// Persists sign-in state in Application.Current.Properties and reads it back at construction;
    /// IsSignedIn is not persisted and resets each launch.
    /// </summary>
    public class AuthStorage
    {
        private const string BiometricsTokenPropertyKey = "Auth:BiometricsToken";
        private const string BiometricsTokenIvPropertyKey = "Auth:BiometricsTokenIV";
        private const string BiometricsTokenExpiryTimePropertyKey = "Auth:BiometricsTokenExpiryTime";
        private const string SessionTokenPropertyKey = "Auth:SessionToken";
        private const string SessionTokenExpiryTimePropertyKey = "Auth:SessionTokenExpiryTime";
        private const string LastSignedInUsernamePropertyKey = "Auth:LastSignedInUsername";

        public AuthStorage()
        {
            // Reads back what the Update methods saved, so a session survives a restart; absent keys
            // leave the defaults.
            var properties = Application.Current.Properties;

            string biometricsToken = properties.GetOrDefault(BiometricsTokenPropertyKey, default(string));
            string biometricsTokenIv = properties.GetOrDefault(BiometricsTokenIvPropertyKey, default(string));
            // Convert.FromBase64String throws FormatException on a malformed stored string, which
            // would fail construction.
            BiometricsToken = biometricsToken == null ? null : Convert.FromBase64String(biometricsToken);
            BiometricsTokenIv = biometricsTokenIv == null ? null : Convert.FromBase64String(biometricsTokenIv);
            // With no stored value, this is DateTime.MinValue rather than null, unlike the session
            // expiry below.
            BiometricsTokenExpiryTime = properties.GetOrDefault(BiometricsTokenExpiryTimePropertyKey, default(DateTime));
            SessionToken = properties.GetOrDefault(SessionTokenPropertyKey, default(string));
            SessionTokenExpiryTime = properties.GetOrDefault(SessionTokenExpiryTimePropertyKey, default(DateTime?));
            LastSignedInUsername = properties.GetOrDefault(LastSignedInUsernamePropertyKey, default(string));
        }

        public bool IsSignedIn { get; set; }

        /// <summary>
        /// Only checks that a session token is present; the expiry time is not consulted here.
        /// </summary>
        public bool HasCredentials => !string.IsNullOrEmpty(SessionToken);

        public byte[] BiometricsToken { get; private set; }

        public byte[] BiometricsTokenIv { get; private set; }

        public DateTime BiometricsTokenExpiryTime { get; private set; }

        public string SessionToken { get; private set; }

        public DateTime? SessionTokenExpiryTime { get; private set; }

        public string LastSignedInUsername { get; private set; }

        public async Task UpdateSessionTokenAsync(string token)
        {
            SessionToken = token;

            // Null, empty or whitespace leaves no expiry, but the token is still stored exactly as
            // given.
            if (string.IsNullOrWhiteSpace(token))
            {
                SessionTokenExpiryTime = null;
            }
            else
            {
                try
                {
                    var handler = new JwtSecurityTokenHandler();
                    // ReadJwtToken only decodes the token to reach its claims. A string that is
                    // not a well-formed JWT throws, and the catch below turns that into a null
                    // expiry.
                    var jsonToken = handler.ReadJwtToken(token);

                    // A token without an exp claim gives DateTime.MinValue, which the check below
                    // maps to null, so no expiry is recorded.
                    var expiryTime = jsonToken.ValidTo;
                    SessionTokenExpiryTime = expiryTime.ToUniversalTime();
                    if (SessionTokenExpiryTime == DateTime.MinValue)
                    {
                        SessionTokenExpiryTime = null;
                    }
                }
                catch (Exception ex)
                {
                    Utility.Log.Error(nameof(AuthStorage), "An exception was thrown while trying to parse a JWT token returned by the server:");
                    Utility.Log.Error(nameof(AuthStorage), ex.ToString());
                    SessionTokenExpiryTime = null;
                }
            }

            // Both keys are written even when clearing, so a stored null replaces the previous
            // token and expiry.
            Application.Current.Properties[SessionTokenPropertyKey] = SessionToken;
            Application.Current.Properties[SessionTokenExpiryTimePropertyKey] = SessionTokenExpiryTime;
            await Application.Current.SavePropertiesAsync();
        }

        public Task ClearSessionCredentialsAsync()
        {
            // Clearing takes the same path as an update: null token, null expiry, then a save.
            return UpdateSessionTokenAsync(null);
        }

        public async Task UpdateBiometricsTokenAsync(byte[] token, byte[] iv, DateTime expiryTime)
        {
            BiometricsToken = token;
            BiometricsTokenIv = iv;
            BiometricsTokenExpiryTime = expiryTime;

            // Stored as Base64 text and decoded by the constructor on the next launch; a null
            // array is stored as null.
            Application.Current.Properties[BiometricsTokenPropertyKey] = token == null ? null : Convert.ToBase64String(token);
            Application.Current.Properties[BiometricsTokenIvPropertyKey] = iv == null ? null : Convert.ToBase64String(iv);
            // The expiry is stored even when the token and IV are null.
            Application.Current.Properties[BiometricsTokenExpiryTimePropertyKey] = expiryTime;
            await Application.Current.SavePropertiesAsync();
        }

        public Task ClearBiometricsCredentialsAsync()
        {
            // After a clear, the biometric expiry holds the local time of clearing, not
            // DateTime.MinValue.
            return UpdateBiometricsTokenAsync(null, null, DateTime.Now);
        }

        public async Task UpdateLastSignedInUsernameAsync(string lastSignedInUsername)
        {
            LastSignedInUsername = lastSignedInUsername;
            Application.Current.Properties[LastSignedInUsernamePropertyKey] = lastSignedInUsername;
            await Application.Current.SavePropertiesAsync();
        }
    }
}
