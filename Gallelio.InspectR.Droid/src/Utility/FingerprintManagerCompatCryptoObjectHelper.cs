using System;
using AndroidX.Core.Hardware.Fingerprint;
using Javax.Crypto;
using Java.Security;
using Android.Security.Keystore;
using Javax.Crypto.Spec;

namespace Gallelio.InspectR.Droid.Utility
{
    /// <summary>
    /// Shares the key alias with the biometric prompt helper, so both use, and may invalidate or
    /// recreate, the same keystore entry.
    /// </summary>
    public class FingerprintManagerCompatCryptoObjectHelper
    {
        /// <summary>
        /// String for keystore name.
        /// </summary>
        const string KeystoreKeyName = "com.gallelio.InspectRX.fingerprint_authentication_key";

        /// <summary>
        /// Interface of KeyStore.
        /// </summary>
        readonly KeyStore keyStore;

        /// <summary>
        /// Get an instance of the KeyStore and initialize it.
        /// </summary>
        public FingerprintManagerCompatCryptoObjectHelper()
        {
            // The AndroidKeyStore provider keeps the key in the device's secure storage instead of
            // app memory.
            keyStore = KeyStore.GetInstance("AndroidKeyStore") ?? throw new InvalidOperationException("Could not obtain application keystore");
            // The Android keystore is loaded with no stream or password, and must be loaded before
            // entries are read.
            keyStore.Load(null);
        }

        /// <summary>
        /// Create a CryptoObject to authenticate with an encryption.
        /// </summary>
        public FingerprintManagerCompat.CryptoObject CreateCryptoObjectEncrypt()
        {
            return new FingerprintManagerCompat.CryptoObject(CreateCipher(CipherMode.EncryptMode));
        }

        /// <summary>
        /// Create a CryptoObject to authenticate with a decryption.
        /// </summary>
        /// <param name="iv">Initialization Vector</param>
        public FingerprintManagerCompat.CryptoObject CreateCryptoObjectDecrypt(byte[] iv)
        {
            return new FingerprintManagerCompat.CryptoObject(CreateCipher(CipherMode.DecryptMode, iv));
        }

        /// <summary>
        /// Recreation is tried only once; a second invalidation rethrows so the caller can handle
        /// it.
        /// </summary>
        private Cipher CreateCipher(CipherMode cipherMode, byte[] iv = null, bool retry = true)
        {
            IKey key = GetKey();
            // This transformation must match the CBC and PKCS7 settings the key was generated
            // with.
            Cipher cipher = Cipher.GetInstance("AES/CBC/PKCS7Padding") ?? throw new InvalidOperationException("Could not obtain biometric cipher");

            try
            {
                // Encryption without an IV gets a random one, which the caller has to keep for
                // decrypting later.
                if (iv == null)
                {
                    cipher.Init(cipherMode, key);
                }
                else
                {
                    cipher.Init(cipherMode, key, new IvParameterSpec(iv));
                }
            }
            catch (KeyPermanentlyInvalidatedException)
            {
                // If new fingerprints are added to the device, the key gets invalidated.
                // Handle that by deleting the invalidated key and recreating it.
                keyStore.DeleteEntry(KeystoreKeyName);

                // Recreate the key and try again.
                if (retry)
                {
                    // The recreated key cannot decrypt data sealed with the old one, so stored
                    // ciphertext becomes unreadable.
                    return CreateCipher(cipherMode, iv, false);
                }
                else
                {
                    throw;
                }
            }

            return cipher;
        }

        private IKey GetKey()
        {
            // The key is generated on first use and reused afterwards.
            if (!keyStore.IsKeyEntry(KeystoreKeyName))
                CreateKey();

            return keyStore.GetKey(KeystoreKeyName, null);
        }


        private void CreateKey()
        {
            // Create the keystore
            KeyGenerator keyGenerator = KeyGenerator.GetInstance("AES", "AndroidKeyStore");

            var keygenParamsBuilder = new KeyGenParameterSpec.Builder(KeystoreKeyName, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                .SetBlockModes(KeyProperties.BlockModeCbc)
                .SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
                .SetUserAuthenticationRequired(true);

            keyGenerator.Init(keygenParamsBuilder.Build());
            keyGenerator.GenerateKey();
        }
    }
}
