/*
 * Unlocks a biometric-bound cipher through the platform BiometricPrompt so the base class can
 * encrypt a fresh token on enrollment or decrypt the stored one on sign-in. Both public flows
 * build a crypto object from the helper, pass it through DoBiometricAuth, and hand the cipher from
 * the result to the base class; decryption needs the IV saved at enrollment. DoBiometricAuth
 * awaits a BiometricCallback whose task carries the outcome: a result on success, null on a hard
 * error, or cancellation on timeout, user cancel or system cancel.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Biometrics;
using AndroidX.Core.Content;
using Javax.Crypto;
using Gallelio.InspectR.Droid.Extensions;
using Gallelio.InspectR.Droid.Utility;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Biometrics;
using Xamarin.Essentials;
using BiometricCipher = Javax.Crypto.Cipher;

namespace Gallelio.InspectR.Droid.Services.BiometricsService
{
    public class AndroidBiometricPromptBiometricsService : AndroidBiometricsServiceBase
    {
        /// <summary>
        /// Used for the permission check, for building the prompt and as the source of the main
        /// executor that runs the prompt's callbacks.
        /// </summary>
        private readonly Android.App.Activity activity;
        private readonly BiometricPromptCryptoObjectHelper cryptoHelper;
        /// <summary>
        /// Consulted only for whether the device has a secure lock screen.
        /// </summary>
        private readonly KeyguardManager keyguardManager;

        public AndroidBiometricPromptBiometricsService(AuthApi authApi, Gallelio.InspectR.Services.AuthStorage authStorage, Android.App.Activity activity, KeyguardManager keyguardManager) : base(authApi, authStorage)
        {
            cryptoHelper = new BiometricPromptCryptoObjectHelper();
            this.activity = activity;
            this.keyguardManager = keyguardManager;
        }

        /// <summary>
        /// Available only when the lock screen is secure and the AndroidX manager reports a strong
        /// (class 3) biometric ready to authenticate; any other status, such as no hardware or
        /// nothing enrolled, gives false.
        /// </summary>
        public override Task<bool> AreBiometricsAvailableAsync()
        {
            var authStatus = AndroidX.Biometric.BiometricManager.From(activity).CanAuthenticate(AndroidX.Biometric.BiometricManager.Authenticators.BiometricStrong);

            return Task.FromResult(keyguardManager.IsKeyguardSecure && authStatus == AndroidX.Biometric.BiometricManager.BiometricSuccess);
        }

        public override async Task<bool> TryEnrollAsync(string uiTitle, string uiInstructions, CancellationToken cancellationToken = default)
        {
            // The encrypt crypto object lets a successful prompt unlock a cipher that the base
            // class then uses on the new token.
            var cryptoObject = cryptoHelper.CreateCryptoObjectEncrypt();

            var result = await DoBiometricAuth(uiTitle, uiInstructions, cryptoObject, cancellationToken);

            // Null means a hard error from the prompt; cancellation and timeout surface instead as
            // an exception from the await above.
            if (result == null) return false;

            return await HandleTryEnrollAsync(result.CryptoObject.Cipher);
        }

        public override async Task<(bool, string)> TryAuthenticateAsync(string uiTitle, string uiInstructions, CancellationToken cancellationToken = default)
        {
            // Skips the prompt when there is no stored, unexpired token, since there would be
            // nothing to decrypt.
            if (!await AreBiometricsEnrolledAsync()) return (false, null);

            // The decrypt cipher has to start from the IV stored with the token at enrollment, or
            // decryption fails in HandleTryAuthenticate.
            var cryptoObject = cryptoHelper.CreateCryptoObjectDecrypt(AuthStorage.BiometricsTokenIv);

            var result = await DoBiometricAuth(uiTitle, uiInstructions, cryptoObject, cancellationToken);

            if (result == null) return (false, null);

            return HandleTryAuthenticate(result.CryptoObject.Cipher);
        }

        private async Task<BiometricPrompt.AuthenticationResult> DoBiometricAuth(string uiTitle, string uiInstructions, BiometricPrompt.CryptoObject crypto, CancellationToken cancellationToken)
        {
            // Checked before any prompt is built, so a missing grant throws PermissionException to
            // the caller instead of returning false.
            if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.UseBiometric) != Permission.Granted)
            {
                throw new Xamarin.Essentials.PermissionException("This app has not been granted permission to use the fingerprint sensor");
            }

            // Local source whose token becomes the prompt's cancellation signal; it is disposed
            // when the method returns.
            using var cancellationTokenSource = new CancellationTokenSource();
            var callback = new BiometricCallback();

            // The Cancel button completes the callback's task as cancelled, so the final await
            // throws; its listener runs on the activity's main executor.
            var prompt = new BiometricPrompt.Builder(activity)
                .SetTitle(uiTitle)
                .SetDescription(uiInstructions)
                .SetNegativeButton("Cancel", activity.MainExecutor, new DelegateClickListener(_ => callback.Cancel()))
                .Build();

            // Cancelling the caller's token cancels the local source, whose token is passed to the
            // prompt as its cancellation signal. Both are released when the prompt ends.
            using var registration = cancellationToken.Register(cancellationTokenSource.Cancel);

            // Authentication starts before the await so the callback can complete the task from
            // the main executor.
            prompt.Authenticate(crypto, cancellationTokenSource.Token.ToCancellationSignal(), activity.MainExecutor, callback);

            // Yields the successful result or null for a hard error, or throws when the task was
            // cancelled.
            return await callback;
        }

        /// <summary>
        /// Bridges the prompt's callbacks to an awaitable task. Each completion uses a Try method,
        /// so only the first of success, error or Cancel takes effect and later calls are ignored.
        /// </summary>
        private sealed class BiometricCallback : BiometricPrompt.AuthenticationCallback
        {
            private readonly TaskCompletionSource<BiometricPrompt.AuthenticationResult> taskCompletionSource;

            public BiometricCallback()
            {
                taskCompletionSource = new TaskCompletionSource<BiometricPrompt.AuthenticationResult>();
            }

            /// <summary>
            /// Makes the callback itself awaitable, as in await callback.
            /// </summary>
            public TaskAwaiter<BiometricPrompt.AuthenticationResult> GetAwaiter()
            {
                return taskCompletionSource.Task.GetAwaiter();
            }

            public void Cancel()
            {
                taskCompletionSource.TrySetCanceled();
            }

            /// <summary>
            /// Timeout and both cancel codes cancel the task so callers see an exception; every
            /// other error completes it with null, which the public methods turn into a false
            /// result.
            /// </summary>
            public override void OnAuthenticationError(BiometricErrorCode errorCode, Java.Lang.ICharSequence errString)
            {
                switch (errorCode)
                {
                    case BiometricErrorCode.Timeout:
                    case BiometricErrorCode.Canceled:
                    case BiometricErrorCode.UserCanceled:
                        taskCompletionSource.TrySetCanceled();
                        break;
                    default:
                        taskCompletionSource.TrySetResult(null);
                        break;
                }
            }

            /// <summary>
            /// A rejected biometric leaves the task pending, so the await keeps waiting for a later
            /// success or error.
            /// </summary>
            public override void OnAuthenticationFailed()
            {
            }

            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
            {
                taskCompletionSource.TrySetResult(result);
            }
        }

        /// <summary>
        /// Adapts a managed delegate to the Java click listener the negative button needs; deriving
        /// from Java.Lang.Object gives it a Java peer.
        /// </summary>
        private sealed class DelegateClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            private readonly Action<int> clickAction;

            public DelegateClickListener(Action<int> clickAction)
            {
                this.clickAction = clickAction;
            }

            /// <summary>
            /// which is the button identifier reported by the dialog, passed through unchanged.
            /// </summary>
            public void OnClick(IDialogInterface dialog, int which)
            {
                this.clickAction(which);
            }
        }
    }
}
