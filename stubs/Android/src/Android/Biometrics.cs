// Stands in for the fingerprint sensor and its APIs: android.hardware.biometrics.BiometricPrompt (the system
// prompt), AndroidX BiometricManager, FingerprintManagerCompat and ContextCompat.CheckSelfPermission. The finger is
// the host's "finger ok|fail"; a phone has an enrolled finger unless no_fingerprint.txt is in the device folder.
using System;
using System.IO;
using Android.Content;
using Android.Hardware.Biometrics;
using Android.Runtime;
using Java.Util.Concurrent;

namespace Android.Hardware
{
    /// <summary>The sensor: one listener at a time (a prompt or a FingerprintManager), fed by the host's finger.</summary>
    public static class FingerprintSensor
    {
        private const int MaxFailures = 5;
        private static Listener listening;

        /// <summary>The open system biometric prompt's text, null when none (for the host's screen).</summary>
        public static string Prompt => listening?.PromptText;

        internal static bool HasEnrolledFinger => !File.Exists(DeviceFolder.Combine("no_fingerprint.txt"));

        /// <summary>A finger on the sensor: false when nothing is listening.</summary>
        public static bool Finger(bool ok)
        {
            Listener listener = listening;
            if (listener == null)
                return false;
            if (ok)
            {
                Close(listener);
                listener.Cipher.Unlocked = true;
                listener.Succeeded();
            }
            else if (++listener.Failures >= MaxFailures)
            {
                Close(listener);
                listener.Error(7, "Too many attempts. Try again later.");
            }
            else
            {
                DeviceFolder.Show("fingerprint", "Not recognized");
                listener.Failed();
            }
            return true;
        }

        /// <summary>The prompt's negative button: false when no prompt is open.</summary>
        public static bool Cancel()
        {
            Listener listener = listening;
            if (listener?.NegativeButton == null)
                return false;
            Close(listener);
            listener.NegativeButton();
            return true;
        }

        internal static void Listen(Listener listener)
        {
            // A new request takes the sensor from the one before, which is told it was canceled.
            if (listening != null)
                Canceled(listening);
            listening = listener;
            DeviceFolder.Show("fingerprint", listener.PromptText ?? "sensor listening");
        }

        internal static void Canceled(Listener listener)
        {
            if (listening != listener)
                return;
            Close(listener);
            listener.Error(5, "Fingerprint operation canceled.");
        }

        private static void Close(Listener listener)
        {
            listening = null;
            if (listener.PromptText != null)
                DeviceFolder.Show("fingerprint", "prompt closed");
        }

        internal sealed class Listener
        {
            public string PromptText;
            public Javax.Crypto.Cipher Cipher;
            public int Failures;
            public Action Succeeded;
            public Action Failed;
            public Action<int, string> Error;
            public Action NegativeButton;
        }
    }
}

namespace Android.Hardware.Biometrics
{
    public enum BiometricErrorCode
    {
        Timeout = 3,
        Canceled = 5,
        Lockout = 7,
        UserCanceled = 10
    }

    public class BiometricPrompt : Java.Lang.Object
    {
        private readonly string title;
        private readonly string description;
        private readonly IExecutor negativeButtonExecutor;
        private readonly IDialogInterfaceOnClickListener negativeButtonListener;

        private BiometricPrompt(Builder builder)
        {
            title = builder.Title;
            description = builder.Description;
            negativeButtonExecutor = builder.NegativeButtonExecutor;
            negativeButtonListener = builder.NegativeButtonListener;
        }

        /// <summary>Shows the prompt until a finger is accepted, the user cancels, or the sensor locks out; the
        /// callback runs on the executor.</summary>
        public void Authenticate(CryptoObject crypto, Android.OS.CancellationSignal cancel, IExecutor executor, AuthenticationCallback callback)
        {
            void Run(Action action) => executor.Execute(new Java.Lang.Runnable(action));
            var listener = new FingerprintSensor.Listener
            {
                PromptText = $"{title}: {description}",
                Cipher = crypto.Cipher,
                Succeeded = () => Run(() => callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto))),
                Failed = () => Run(callback.OnAuthenticationFailed),
                Error = (code, text) => Run(() => callback.OnAuthenticationError((BiometricErrorCode)code, new Java.Lang.String(text))),
                NegativeButton = () => negativeButtonExecutor.Execute(new Java.Lang.Runnable(() => negativeButtonListener.OnClick(null, -2)))
            };
            FingerprintSensor.Listen(listener);
            cancel.SetOnCancel(() => FingerprintSensor.Canceled(listener));
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(BiometricErrorCode errorCode, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto) => CryptoObject = crypto;

            public CryptoObject CryptoObject { get; }
        }

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Javax.Crypto.Cipher cipher) => Cipher = cipher;

            public Javax.Crypto.Cipher Cipher { get; }
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            internal string Title { get; private set; }
            internal string Description { get; private set; }
            internal IExecutor NegativeButtonExecutor { get; private set; }
            internal IDialogInterfaceOnClickListener NegativeButtonListener { get; private set; }

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetDescription(string description)
            {
                Description = description;
                return this;
            }

            /// <summary>
            /// The text argument is ignored in this stub, whereas Android shows it as the label of
            /// the prompt's negative button.
            /// </summary>
            public Builder SetNegativeButton(string text, IExecutor executor, IDialogInterfaceOnClickListener listener)
            {
                NegativeButtonExecutor = executor;
                NegativeButtonListener = listener;
                return this;
            }

            /// <summary>
            /// Builds without any checks, whereas the Android builder throws
            /// IllegalArgumentException when the title is empty or no negative button was set.
            /// </summary>
            public BiometricPrompt Build() => new BiometricPrompt(this);
        }
    }
}

namespace AndroidX.Biometric
{
    public class BiometricManager : Java.Lang.Object
    {
        public const int BiometricSuccess = 0;
        public const int BiometricErrorNoneEnrolled = 11;

        public static BiometricManager From(Context context) => new BiometricManager();

        /// <summary>
        /// The authenticators argument is ignored, and only success or none-enrolled comes back,
        /// whereas the AndroidX manager also reports cases such as missing hardware.
        /// </summary>
        public int CanAuthenticate(int authenticators) =>
            Android.Hardware.FingerprintSensor.HasEnrolledFinger ? BiometricSuccess : BiometricErrorNoneEnrolled;

        public static class Authenticators
        {
            public const int BiometricStrong = 15;
        }
    }
}

namespace AndroidX.Core.OS
{
    /// <summary>
    /// Derives from the android.os signal here so that the same cancel hook serves both
    /// Authenticate methods, whereas the AndroidX CancellationSignal is a separate class.
    /// </summary>
    public sealed class CancellationSignal : global::Android.OS.CancellationSignal
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Granted unless the device folder's denied.txt names the permission.</summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            DeviceFolder.IsDenied(permission) ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted;
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    /// <summary>Listens to the sensor without any UI of its own; callbacks come on the main thread.</summary>
    public class FingerprintManagerCompat : Java.Lang.Object
    {
        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        /// <summary>
        /// Fixed at true in this stub, whereas the AndroidX class reports whether the device
        /// actually has a fingerprint sensor.
        /// </summary>
        public bool IsHardwareDetected => true;

        public bool HasEnrolledFingerprints => Android.Hardware.FingerprintSensor.HasEnrolledFinger;

        public void Authenticate(CryptoObject crypto, int flags, AndroidX.Core.OS.CancellationSignal cancel, AuthenticationCallback callback, Android.OS.Handler handler)
        {
            handler ??= new Android.OS.Handler(Android.OS.Looper.MainLooper);
            var listener = new Android.Hardware.FingerprintSensor.Listener
            {
                Cipher = crypto.Cipher,
                Succeeded = () => handler.Post(() => callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto))),
                Failed = () => handler.Post(callback.OnAuthenticationFailed),
                Error = (code, text) => handler.Post(() => callback.OnAuthenticationError(code, new Java.Lang.String(text)))
            };
            Android.Hardware.FingerprintSensor.Listen(listener);
            cancel?.SetOnCancel(() => Android.Hardware.FingerprintSensor.Canceled(listener));
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            /// <summary>
            /// This stub never calls it, whereas on a device the sensor reports recoverable
            /// problems, such as a partial or dirty read, through this callback.
            /// </summary>
            public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }

        public sealed class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto) => CryptoObject = crypto;

            public CryptoObject CryptoObject { get; }
        }

        public class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Javax.Crypto.Cipher cipher) => Cipher = cipher;

            public Javax.Crypto.Cipher Cipher { get; }
        }
    }
}
