/*
 * Finds pages starting from the application's MainPage: either the root of its navigation stack or
 * the page the user currently sees. Also offers a typed lookup of application resources.
 */
using System.Linq;
using Xamarin.Forms;

namespace Gallelio.InspectR.Extensions {
    public static class ApplicationExtensions {
        public static Page GetRootPage(this Application application) {
            Page rootPage = application.MainPage;
            // Only a NavigationPage is unwrapped, and only one level; any other MainPage is
            // returned as is.
            if (rootPage is NavigationPage navPage) {
                rootPage = navPage.RootPage;
            }
            return rootPage;
        }

        public static Page GetCurrentPage(this Application application) {
            // Drills down in a fixed order: the top modal, then the top of the navigation stack,
            // then a flyout's detail, then a tabbed page's selected page, unwrapping a
            // NavigationPage at each step via AsRealPage.
            Page currentPage = application.MainPage.AsRealPage();
            if (currentPage.Navigation.ModalStack.Count > 0) {
                currentPage = currentPage.Navigation.ModalStack.Last().AsRealPage();
            }
            if (currentPage.Navigation.NavigationStack.Count > 0) {
                currentPage = currentPage.Navigation.NavigationStack.Last().AsRealPage();
            }
            if (currentPage is FlyoutPage flyoutPage) {
                currentPage = flyoutPage.Detail.AsRealPage();
            }
            if (currentPage is MultiPage<Page> multiPage) {
                currentPage = multiPage.CurrentPage.AsRealPage();
            }
            return currentPage;
        }

        public static T GetStaticResource<T>(this Application application, string resourceKey, T defaultValue = default) {
            if (application.Resources.TryGetValue(resourceKey, out object value)) {
                // The cast throws if the stored value isn't a T; defaultValue is returned only for
                // a missing key.
                return (T) value;
            }
            return defaultValue;
        }
    }
}
