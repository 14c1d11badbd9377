/*
 * UI helpers for pages and controls. They wrap a page in a navigation page, find the visible page
 * inside a NavigationPage, and show a loading dialog while async work runs. They also disable an
 * element or cell during an action and then restore its earlier enabled state.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Gallelio.InspectR.Utility.UI.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Gallelio.InspectR.Extensions {
    public static class FormsExtensions {
        /// <summary>
        /// Each call creates a new MisNavigationPage with page as its root.
        /// </summary>
        public static NavigationPage AsNavigationPage(this Page page) => new MisNavigationPage(page);

        /// <summary>
        /// Unwraps one level only: a NavigationPage gives its current top page, and anything else
        /// comes back unchanged.
        /// </summary>
        public static Page AsRealPage(this Page page)
            => page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;

        public static async Task WithActivityMessageAsync(this Page page, string message, System.Func<Task> activity) {
            // The using declaration disposes the loading dialog when the method returns, whether
            // activity completes or throws.
            using var dialog = UserDialogs.Instance.Loading(message);
            await activity();
        }

        public static async Task<T> WithActivityMessageAsync<T>(this Page page, string message, System.Func<Task<T>> activity) {
            using var dialog = UserDialogs.Instance.Loading(message);
            return await activity();
        }

        /// <summary>
        /// These overloads hand the open dialog to the activity so it can change the dialog while
        /// it works.
        /// </summary>
        public static async Task WithActivityMessageAsync(this Page page, string message, System.Func<IProgressDialog, Task> activity) {
            using var dialog = UserDialogs.Instance.Loading(message);
            await activity(dialog);
        }

        public static async Task<T> WithActivityMessageAsync<T>(this Page page, string message,
                                                                System.Func<IProgressDialog, Task<T>> activity) {
            using var dialog = UserDialogs.Instance.Loading(message);
            return await activity(dialog);
        }

        public static void DisableWhile(this VisualElement element, System.Action action) {
            // The earlier value is restored rather than true, so an element that was already
            // disabled stays disabled. The finally block restores it even if action throws.
            bool wasEnabled = element.IsEnabled;
            try {
                element.IsEnabled = false;
                action();
            } finally {
                element.IsEnabled = wasEnabled;
            }
        }

        public static async Task DisableWhile(this VisualElement element, System.Func<Task> action) {
            bool wasEnabled = element.IsEnabled;
            try {
                // Both IsEnabled changes are marshalled to the main thread, so this method can be
                // awaited off the UI thread; the action itself runs on the caller's context.
                await MainThread.InvokeOnMainThreadAsync(() => element.IsEnabled = false);
                await action();
            } finally {
                await MainThread.InvokeOnMainThreadAsync(() => element.IsEnabled = wasEnabled);
            }
        }

        /// <summary>
        /// Uses the same save, disable and restore pattern as the VisualElement overloads, applied
        /// to a Cell.
        /// </summary>
        public static void DisableWhile(this Cell cell, System.Action action) {
            bool wasEnabled = cell.IsEnabled;
            try {
                cell.IsEnabled = false;
                action();
            } finally {
                cell.IsEnabled = wasEnabled;
            }
        }

        public static async Task DisableWhile(this Cell cell, System.Func<Task> action) {
            bool wasEnabled = cell.IsEnabled;
            try {
                await MainThread.InvokeOnMainThreadAsync(() => cell.IsEnabled = false);
                await action();
            } finally {
                await MainThread.InvokeOnMainThreadAsync(() => cell.IsEnabled = wasEnabled);
            }
        }
    }
}
