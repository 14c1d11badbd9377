/*
 * Groups the constants for the keystore-backed key used by fingerprint authentication: its alias,
 * the keystore provider name and the cipher settings.
 */
using Android.Security.Keystore;

namespace Gallelio.InspectR.Droid.Utility
{
    public static class AndroidConstants
    {
        public static class Auth
        {
            public const string FingerprintKeyName = "com.gallelio.InspectRX.fingerprint_authentication_key";
            public const string KeyStoreName = "AndroidKeyStore";
            public const string KeyAlgorithm = KeyProperties.KeyAlgorithmAes;
            public const string BlockMode = KeyProperties.BlockModeCbc;
            public const string EncryptionPadding = KeyProperties.EncryptionPaddingPkcs7;
            /// <summary>
            /// Joins algorithm, block mode and padding with slashes, the transformation form used
            /// when requesting a cipher.
            /// </summary>
            public const string Transformation = KeyAlgorithm + "/" + BlockMode + "/" + EncryptionPadding;
        }
    }
}
