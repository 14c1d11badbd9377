/*
 * Writes log messages to the Android log under the fixed tag InspectR, prefixing each message with
 * the caller's tag in brackets.
 */
using Android.OS;
using Gallelio.InspectR.Services.Abstract;
using Android.Util;

namespace Gallelio.InspectR.Droid.Services {
    /// <inheritdoc />
    internal class AndroidLogService : INativeLogService {
        public void Verbose(string tag, string message) {
            Log.Verbose("InspectR", $"[{tag}] {message}");
        }

        public void Debug(string tag, string message) {
            Log.Debug("InspectR", $"[{tag}] {message}");
        }

        public void Info(string tag, string message) {
            Log.Info("InspectR", $"[{tag}] {message}");
        }

        public void Warn(string tag, string message) {
            Log.Warn("InspectR", $"[{tag}] {message}");
        }

        public void Error(string tag, string message) {
            Log.Error("InspectR", $"[{tag}] {message}");
        }

        /// <summary>
        /// Activity entries go at debug level under their own tag, ActivityLog/ plus the caller
        /// tag, with the message unprefixed.
        /// </summary>
        public void Activity(string tag, string message) {
            Log.Debug($"ActivityLog/{tag}", message);
        }
    }
}
