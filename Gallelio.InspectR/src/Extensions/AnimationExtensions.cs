/*
 * Turns the callback-based Xamarin.Forms Animate call into an awaitable Task that yields the final
 * value and whether the animation was cancelled.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Gallelio.InspectR.Extensions {
    public static class AnimationExtensions {
        public static Task<(double finalValue, bool wasCancelled)> AnimateAsync(this IAnimatable animatable, string name,
                                                                                Animation animation,
                                                                                uint rate = 16u,
                                                                                uint length = 250u,
                                                                                Easing easing = null,
                                                                                System.Func<bool> repeat = null) {
            // Only the finished callback below sets a result, so the task never faults. A
            // cancelled animation still completes normally, with wasCancelled set to true.
            var completionSource = new TaskCompletionSource<(double finalValue, bool wasCancelled)>();
            animatable.Animate(name, animation, rate, length, easing, (finalValue, wasCanceled) => {
                completionSource.SetResult((finalValue, wasCanceled));
            }, repeat); return completionSource.Task;
        }
    }
}
