/*
 * Places a phone call with an ACTION_CALL intent started from the main activity, then polls
 * TelephonyManager's call state until the call ends and returns how long it lasted.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.Telephony;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Droid.Services {
    /// <inheritdoc cref="IPhoneService"/>
    public class AndroidPhoneService : IPhoneService {
        /// <summary>
        /// The current main activity
        /// </summary>
        protected MainActivity MainActivity { get; }

        /// <summary>
        /// The Android <see cref="TelephonyManager"/> instance
        /// </summary>
        protected TelephonyManager TelephonyManager { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidPhoneService"/> class.
        /// </summary>
        /// <param name="mainActivity">The current activity</param>
        /// <param name="telephonyManager">The Android <see cref="TelephonyManager"/> instance</param>
        public AndroidPhoneService(MainActivity mainActivity, TelephonyManager telephonyManager) {
            MainActivity = mainActivity;
            TelephonyManager = telephonyManager;
        }

        /// <inheritdoc />
        public async Task<TimeSpan> CallPhoneNumberAsync(string phoneNumber, CancellationToken cancellationToken) {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                throw new ArgumentNullException(nameof(phoneNumber));

            // Dialing happens only from an idle phone, so the watcher below starts from Idle.
            if (TelephonyManager.CallState != CallState.Idle)
                throw new InvalidOperationException("Another phone call is already in progress");

            // perform phone call operation
            using var phoneNumberUri = global::Android.Net.Uri.Parse($"tel:{phoneNumber}");
            // ACTION_CALL dials directly rather than opening the dialer, and needs the CALL_PHONE
            // permission.
            using var dialIntent = new Intent(Intent.ActionCall, phoneNumberUri);
            
            MainActivity.StartActivity(dialIntent);

            // wait for call to be ended
            return await WatchCallState(cancellationToken);
        }

        /// <summary>
        /// Polls once a second. Duration runs from the first poll that sees Offhook to the first
        /// later poll that sees Idle, so it is accurate to about a second; e.g. Offhook seen at t=3
        /// s and Idle at t=65 s returns 62 s.
        /// </summary>
        private async Task<TimeSpan> WatchCallState(CancellationToken cancellationToken) {
            var callHasStarted = false;
            // Placeholder only: it is replaced before any return, since returning requires
            // callHasStarted.
            var callStartedDateTime = DateTime.UnixEpoch;
            
            while (true) {
                if (callHasStarted) {
                    if (TelephonyManager.CallState == CallState.Idle) {
                        return DateTime.Now - callStartedDateTime;
                    }
                }
                else {
                    if (TelephonyManager.CallState == CallState.Offhook) {
                        callHasStarted = true;
                        callStartedDateTime = DateTime.Now;
                    }
                }

                // The only other exit: if the state never reaches Offhook, the loop runs until the
                // token is cancelled and throws OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();
                
                await Task.Delay(1000);
            }
        }
    }
}
