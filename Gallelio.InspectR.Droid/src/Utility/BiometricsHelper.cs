/*
 * Tells callers whether the device runs Android 9 (API 28, P) or later, where BiometricPrompt
 * exists.
 */
using Android.OS;

namespace Gallelio.InspectR.Droid.Utility
{
    public static class BiometricsHelper
    {
        public static bool CanUseBiometricPrompt() => Build.VERSION.SdkInt >= BuildVersionCodes.P;
    }
}
