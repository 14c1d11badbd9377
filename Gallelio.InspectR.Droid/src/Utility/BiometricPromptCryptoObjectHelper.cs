using System;
using Javax.Crypto;
using Java.Security;
using Android.Hardware.Biometrics;
using Android.Security.Keystore;
using Javax.Crypto.Spec;
using Android.OS;

namespace Gallelio.InspectR.Droid.Utility
{
    /// <summary>
    /// Class to manually create CryptoObjects.
    /// </summary>
    public class BiometricPromptCryptoObjectHelper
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
        public BiometricPromptCryptoObjectHelper()
        {
            // The AndroidKeyStore provider holds keys in the device's secure storage, so key
            // material never enters app memory.
            keyStore = KeyStore.GetInstance("AndroidKeyStore") ?? throw new InvalidOperationException("Could not obtain application keystore");
            // The Android keystore takes no stream or password, so null is passed; it must be
            // loaded before any entry is read.
            keyStore.Load(null);
        }

        /// <summary>
        /// Create a CryptoObject to authenticate with an encryption.
        /// </summary>
        public BiometricPrompt.CryptoObject CreateCryptoObjectEncrypt()
        {
            return new BiometricPrompt.CryptoObject(CreateCipher(CipherMode.EncryptMode));
        }
        
        /// <summary>
        /// Create a CryptoObject to authenticate with a decryption.
        /// </summary>
        /// <param name="iv">Initialization Vector</param>
        public BiometricPrompt.CryptoObject CreateCryptoObjectDecrypt(byte[] iv)
        {
            return new BiometricPrompt.CryptoObject(CreateCipher(CipherMode.DecryptMode, iv));
        }

        /// <summary>
        /// The retry flag limits recovery to one key recreation, so a key that keeps failing
        /// rethrows instead of recursing forever.
        /// </summary>
        private Cipher CreateCipher(CipherMode cipherMode, byte[] iv = null, bool retry = true)
        {
            IKey key = GetKey();
            // The transformation must match the block mode and padding the key was generated with,
            // or Init rejects the key.
            Cipher cipher = Cipher.GetInstance("AES/CBC/PKCS7Padding") ?? throw new InvalidOperationException("Could not obtain biometric cipher");

            try
            {
                // With no IV, encryption makes a fresh random IV that the caller must keep for a
                // later decrypt.
                if (iv == null)
                {
                    cipher.Init(cipherMode, key);
                }
                else
                {
                    // Decryption has to reuse the exact IV that encryption produced, or the data
                    // cannot be read.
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
                    // GetKey sees the deleted entry missing and generates a new key, so earlier
                    // ciphertext can no longer be decrypted.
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
            // The key is created lazily on first use and reused while it stays valid.
            if (!keyStore.IsKeyEntry(KeystoreKeyName))
                CreateKey();

            return keyStore.GetKey(KeystoreKeyName, null);
        }

        private void CreateKey()
        {
            // Create the keystore
            KeyGenerator keyGenerator = KeyGenerator.GetInstance("AES", "AndroidKeyStore");

            // Only CBC with PKCS7 is allowed here, matching the cipher transformation above.
            var keygenParamsBuilder = new KeyGenParameterSpec.Builder(KeystoreKeyName, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                .SetBlockModes(KeyProperties.BlockModeCbc)
                .SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
                .SetUserAuthenticationRequired(true);

            keyGenerator.Init(keygenParamsBuilder.Build());
            keyGenerator.GenerateKey();
        }
    }
}
