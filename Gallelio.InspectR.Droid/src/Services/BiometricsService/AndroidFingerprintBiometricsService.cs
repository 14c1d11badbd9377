/*
 * Offers the same enroll and authenticate flows as the prompt-based service but on
 * FingerprintManagerCompat, which draws no UI, so an app FingerprintDialog is shown during the
 * scan. DoFingerprintAuth shows the dialog on the main thread, starts the sensor with a
 * cancellation signal tied to a local token source, and awaits a FingerprintCallback for the
 * result. Caller cancellation and the dialog's own Canceled event both cancel that source, sensor
 * help text appears in the dialog, and the dialog is hidden after success, a hard error or
 * cancellation.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.Content;
using AndroidX.Core.Hardware.Fingerprint;
using Javax.Crypto;
using Gallelio.InspectR.Droid.Extensions;
using Gallelio.InspectR.Droid.Utility;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Biometrics;
using Gallelio.InspectR.UI.Dialogs;
using Gallelio.InspectR.Utility;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamarinBiometricCipher = Javax.Crypto.Cipher;

namespace Gallelio.InspectR.Droid.Services.BiometricsService
{
    public class AndroidFingerprintBiometricsService : AndroidBiometricsServiceBase
    {
        /// <summary>
        /// Passed as the flags argument of Authenticate, so no flags are set.
        /// </summary>
        private const int FingerprintFlags = 0;
        /// <summary>
        /// Created from the activity; answers the hardware and enrollment checks and runs the scan.
        /// </summary>
        private readonly FingerprintManagerCompat fingerprints;
        private readonly Android.App.Activity activity;
        private readonly FingerprintManagerCompatCryptoObjectHelper cryptoHelper;
        private readonly KeyguardManager keyguardManager;

        public AndroidFingerprintBiometricsService(AuthApi authApi, Gallelio.InspectR.Services.AuthStorage authStorage, Android.App.Activity activity, KeyguardManager keyguardManager) : base(authApi, authStorage)
        {
            fingerprints = FingerprintManagerCompat.From(activity);
            cryptoHelper = new FingerprintManagerCompatCryptoObjectHelper();
            this.activity = activity;
            this.keyguardManager = keyguardManager;
        }

        /// <summary>
        /// True only with a secure lock screen, detected fingerprint hardware and at least one
        /// enrolled fingerprint; enrolled here means device fingerprints, not the app's stored
        /// token.
        /// </summary>
        public override Task<bool> AreBiometricsAvailableAsync()
        {
            return Task.FromResult(keyguardManager.IsKeyguardSecure && fingerprints.IsHardwareDetected && fingerprints.HasEnrolledFingerprints);
        }

        public override async Task<bool> TryEnrollAsync(string uiTitle, string uiInstructions, CancellationToken cancellationToken = default)
        {
            var cryptoObject = cryptoHelper.CreateCryptoObjectEncrypt();

            var result = await DoFingerprintAuth(uiTitle, uiInstructions, cryptoObject, cancellationToken);

            // Null means a hard sensor error; cancellation and timeout throw from the await
            // instead.
            if (result == null) return false;

            return await HandleTryEnrollAsync(result.CryptoObject.Cipher);
        }

        public override async Task<(bool, string)> TryAuthenticateAsync(string uiTitle, string uiInstructions, CancellationToken cancellationToken = default)
        {
            // Without a stored, unexpired token there is nothing to decrypt, so no dialog is
            // shown.
            if (!await AreBiometricsEnrolledAsync()) return (false, null);

            // The decrypt cipher needs the IV stored with the token at enrollment.
            var cryptoObject = cryptoHelper.CreateCryptoObjectDecrypt(AuthStorage.BiometricsTokenIv);

            var result = await DoFingerprintAuth(uiTitle, uiInstructions, cryptoObject, cancellationToken);

            if (result == null) return (false, null);

            return HandleTryAuthenticate(result.CryptoObject.Cipher);
        }

        private async Task<FingerprintManagerCompat.AuthenticationResult> DoFingerprintAuth(string uiTitle, string uiInstructions, FingerprintManagerCompat.CryptoObject crypto, CancellationToken cancellationToken)
        {
            // Checks the fingerprint permission rather than the biometric one; without it a
            // PermissionException reaches the caller before any dialog is shown.
            if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.UseFingerprint) != Permission.Granted)
            {
                throw new Xamarin.Essentials.PermissionException("This app has not been granted permission to use the fingerprint sensor");
            }

            using var cancellationTokenSource = new CancellationTokenSource();
            var callback = new FingerprintCallback();

            // The dialog supplies the Canceled event and the ErrorText used below.
            var fingerprintDialog = Dependency.Inject<FingerprintDialog>();

            // A caller cancel stops the sensor and hides the dialog. Hiding is switched to the UI
            // thread because the token may be cancelled from any thread. Released when the attempt
            // ends, so a later cancel does not reach this dialog.
            using var registration = cancellationToken.Register(() =>
            {
                cancellationTokenSource.Cancel();

                AsyncHelper.SafeAsyncVoid(async () =>
                {
                    await AsyncHelper.SwitchToUIThreadAsync();

                    await fingerprintDialog.HideAsync();
                }, true);
            });
            // The dialog's Canceled event is how the user stops the scan, by cancelling the signal
            // passed to the sensor.
            fingerprintDialog.Canceled += (s, e) => cancellationTokenSource.Cancel();

            // Help text from the sensor replaces the dialog's error text while scanning continues.
            callback.HelpMessage += message => fingerprintDialog.Model.ErrorText = message;
            // Shown on the main thread and awaited before the sensor starts.
            await Device.InvokeOnMainThreadAsync(() => fingerprintDialog.ShowAsync(uiTitle, uiInstructions));

            try
            {
                // The signal comes from the local source, so either cancel path stops the scan;
                // the handler argument is null.
                fingerprints.Authenticate(crypto, FingerprintFlags, cancellationTokenSource.Token.ToAndroidXCancellationSignal(), callback, null);
                var result = await callback;

                // Reached for both a success and a null hard-error result, so the dialog is hidden
                // either way.
                await Device.InvokeOnMainThreadAsync(fingerprintDialog.HideAsync);

                return result;
            }
            catch (TaskCanceledException)
            {
                // A cancelled task hides the dialog and rethrows so the caller still sees the
                // cancellation; other exceptions skip this hide.
                await Device.InvokeOnMainThreadAsync(fingerprintDialog.HideAsync);

                throw;
            }
        }

        /// <summary>
        /// Awaitable bridge from the compat callbacks to a task, like the prompt service's
        /// callback, plus a HelpMessage event that feeds the dialog.
        /// </summary>
        private sealed class FingerprintCallback : FingerprintManagerCompat.AuthenticationCallback
        {
            /// <summary>
            /// Raw error codes for timeout, canceled and user canceled, because this callback
            /// receives plain ints.
            /// </summary>
            private const int ErrorTimeout = 3;
            private const int ErrorCanceled = 5;
            private const int ErrorUserCanceled = 10;

            private readonly TaskCompletionSource<FingerprintManagerCompat.AuthenticationResult> taskCompletionSource;

            public event Action<string> HelpMessage;

            public FingerprintCallback()
            {
                taskCompletionSource = new TaskCompletionSource<FingerprintManagerCompat.AuthenticationResult>();
            }

            public TaskAwaiter<FingerprintManagerCompat.AuthenticationResult> GetAwaiter()
            {
                return taskCompletionSource.Task.GetAwaiter();
            }

            public override void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
                // These three codes cancel the task so the await throws; any other code completes
                // it with null.
                switch (errMsgId)
                {
                    case ErrorTimeout:
                    case ErrorCanceled:
                    case ErrorUserCanceled:
                        taskCompletionSource.TrySetCanceled();
                        break;
                    default:
                        taskCompletionSource.TrySetResult(null);
                        break;
                }
            }

            /// <summary>
            /// A non-matching finger leaves the task pending so the scan continues.
            /// </summary>
            public override void OnAuthenticationFailed()
            {
            }

            public override void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
            {
                // Forwarded as a string to subscribers; with none attached the message is dropped.
                HelpMessage?.Invoke(helpString.ToString());
            }

            public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
            {
                taskCompletionSource.TrySetResult(result);
            }
        }
    }
}
