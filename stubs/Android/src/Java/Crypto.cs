// Stands in for java.security.KeyStore with the "AndroidKeyStore" provider, javax.crypto (Cipher, KeyGenerator) and
// android.security.keystore: real AES through .NET. Keys live in the app's data folder (keystore/, beside files/), so
// they last as long as the app's data, as on a device; a key made with user authentication required works only in a
// cipher that a biometric prompt has unlocked.
using System;
using System.IO;
using System.Security.Cryptography;
using Java.Security;
using Java.Security.Spec;

namespace Java.Security
{
    public interface IKey
    {
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }

    public class KeyStoreException : GeneralSecurityException
    {
        public KeyStoreException(string message) : base(message) { }
    }

    public class InvalidKeyException : GeneralSecurityException
    {
        public InvalidKeyException(string message) : base(message) { }
    }

    public class KeyStore : Java.Lang.Object
    {
        private string folder;

        private KeyStore()
        {
        }

        public interface ILoadStoreParameter
        {
        }

        public static KeyStore GetInstance(string type) =>
            type == "AndroidKeyStore" ? new KeyStore() : throw new KeyStoreException(type + " not found");

        public void Load(ILoadStoreParameter param) =>
            folder = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(Android.App.Application.FilesPath), "keystore")).FullName;

        public bool IsKeyEntry(string alias) => File.Exists(EntryPath(alias));

        public IKey GetKey(string alias, char[] password)
        {
            if (!IsKeyEntry(alias))
                return null;
            string[] entry = File.ReadAllLines(EntryPath(alias));
            return new Javax.Crypto.SecretKey(Convert.FromBase64String(entry[0]), bool.Parse(entry[1]));
        }

        public void DeleteEntry(string alias) => File.Delete(EntryPath(alias));

        internal static void Store(string alias, Javax.Crypto.SecretKey key)
        {
            var store = GetInstance("AndroidKeyStore");
            store.Load(null);
            File.WriteAllLines(store.EntryPath(alias), new[] { Convert.ToBase64String(key.Bytes), key.UserAuthenticationRequired.ToString() });
        }

        private string EntryPath(string alias) =>
            Path.Combine(folder ?? throw new KeyStoreException("Uninitialized keystore"), alias);
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec
    {
    }
}

namespace Javax.Crypto
{
    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2
    }

    public interface ISecretKey : IKey
    {
    }

    internal sealed class SecretKey : Java.Lang.Object, ISecretKey
    {
        public SecretKey(byte[] bytes, bool userAuthenticationRequired)
        {
            Bytes = bytes;
            UserAuthenticationRequired = userAuthenticationRequired;
        }

        public byte[] Bytes { get; }

        public bool UserAuthenticationRequired { get; }
    }

    public class IllegalBlockSizeException : GeneralSecurityException
    {
        public IllegalBlockSizeException(string message) : base(message) { }
    }

    public class BadPaddingException : GeneralSecurityException
    {
        public BadPaddingException(string message) : base(message) { }
    }

    public class Cipher : Java.Lang.Object
    {
        private SecretKey key;
        private byte[] iv;
        private CipherMode mode;

        private Cipher()
        {
        }

        /// <summary>Set by a biometric prompt that succeeded with this cipher.</summary>
        internal bool Unlocked { get; set; }

        /// <summary>
        /// Only this one transformation is accepted, and any other throws a plain
        /// GeneralSecurityException, unlike Java, which supports many transformations and throws
        /// NoSuchAlgorithmException.
        /// </summary>
        public static Cipher GetInstance(string transformation) => transformation == "AES/CBC/PKCS7Padding"
            ? new Cipher()
            : throw new GeneralSecurityException("Cannot find any provider supporting " + transformation);

        public void Init(CipherMode opmode, IKey key)
        {
            if (opmode == CipherMode.DecryptMode)
                throw new GeneralSecurityException("IV required when decrypting. Use IvParameterSpec or AlgorithmParameters to provide it.");
            using var aes = Aes.Create();
            aes.GenerateIV();
            Init(opmode, key, new Spec.IvParameterSpec(aes.IV));
        }

        /// <summary>
        /// The parameters are cast to IvParameterSpec, so any other spec throws
        /// InvalidCastException here, unlike Java, which throws InvalidAlgorithmParameterException.
        /// </summary>
        public void Init(CipherMode opmode, IKey key, IAlgorithmParameterSpec @params)
        {
            this.key = key as SecretKey ?? throw new InvalidKeyException("Unsupported key");
            iv = ((Spec.IvParameterSpec)@params).IV;
            mode = opmode;
            Unlocked = false;
        }

        public byte[] GetIV() => (byte[])iv?.Clone();

        public byte[] DoFinal(byte[] input)
        {
            // A cipher used before Init throws a plain Java.Lang.Exception in this stub, unlike
            // Java, which throws IllegalStateException.
            if (key == null)
                throw new Java.Lang.Exception("Cipher not initialized");
            if (key.UserAuthenticationRequired && !Unlocked)
                throw new IllegalBlockSizeException("Key user not authenticated");
            using var aes = Aes.Create();
            aes.Key = key.Bytes;
            aes.IV = iv;
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using ICryptoTransform transform = mode == CipherMode.EncryptMode ? aes.CreateEncryptor() : aes.CreateDecryptor();
            try
            {
                return transform.TransformFinalBlock(input, 0, input.Length);
            }
            catch (CryptographicException ex)
            {
                throw new BadPaddingException(ex.Message);
            }
        }
    }

    public class KeyGenerator : Java.Lang.Object
    {
        private Android.Security.Keystore.KeyGenParameterSpec spec;

        private KeyGenerator()
        {
        }

        public static KeyGenerator GetInstance(string algorithm, string provider) =>
            algorithm == "AES" && provider == "AndroidKeyStore"
                ? new KeyGenerator()
                : throw new GeneralSecurityException($"{algorithm} from {provider} not available");

        public void Init(IAlgorithmParameterSpec @params) => spec = (Android.Security.Keystore.KeyGenParameterSpec)@params;

        public ISecretKey GenerateKey()
        {
            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.GenerateKey();
            var key = new SecretKey(aes.Key, spec.UserAuthenticationRequired);
            KeyStore.Store(spec.KeystoreAlias, key);
            return key;
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class IvParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        public IvParameterSpec(byte[] iv) => IV = (byte[])iv.Clone();

        internal byte[] IV { get; }
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2
    }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeCbc = "CBC";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    public class KeyPermanentlyInvalidatedException : InvalidKeyException
    {
        public KeyPermanentlyInvalidatedException(string message) : base(message) { }
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        private KeyGenParameterSpec(string keystoreAlias, bool userAuthenticationRequired)
        {
            KeystoreAlias = keystoreAlias;
            UserAuthenticationRequired = userAuthenticationRequired;
        }

        public string KeystoreAlias { get; }

        public bool UserAuthenticationRequired { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly string keystoreAlias;
            private bool userAuthenticationRequired;

            /// <summary>
            /// The purposes are ignored, so the key can both encrypt and decrypt whatever was
            /// asked, unlike Android, which limits a keystore key to the purposes given.
            /// </summary>
            public Builder(string keystoreAlias, KeyStorePurpose purposes) => this.keystoreAlias = keystoreAlias;

            /// <summary>Only CBC exists here (Cipher accepts AES/CBC/PKCS7Padding alone).</summary>
            public Builder SetBlockModes(params string[] blockModes) => this;

            public Builder SetEncryptionPaddings(params string[] paddings) => this;

            public Builder SetUserAuthenticationRequired(bool required)
            {
                userAuthenticationRequired = required;
                return this;
            }

            public KeyGenParameterSpec Build() => new KeyGenParameterSpec(keystoreAlias, userAuthenticationRequired);
        }
    }
}
