/*
 * Bridges a .NET CancellationToken to an AndroidX or platform CancellationSignal. Each method
 * creates a fresh signal and registers its Cancel on the token, so cancelling the token cancels
 * the signal; a token that is already cancelled cancels it at once.
 */
using AndroidX.Core.OS;
using System.Threading;

namespace Gallelio.InspectR.Droid.Extensions
{
    public static class CancellationTokenExtensions
    {
        public static CancellationSignal ToAndroidXCancellationSignal(this CancellationToken cancellationToken)
        {
            var cancellationSignal = new CancellationSignal();
            cancellationToken.Register(cancellationSignal.Cancel);
            return cancellationSignal;
        }

        public static Android.OS.CancellationSignal ToCancellationSignal( this CancellationToken cancellationToken )
        {
            var cancellationSignal = new Android.OS.CancellationSignal();
            cancellationToken.Register(cancellationSignal.Cancel);
            return cancellationSignal;
        }

    }
}
