/*
 * Sets the flyout's detail page when the page is built. It restores the drawer page saved in
 * preferences if exactly one drawer item has that title. Otherwise it falls back to the single
 * primary item marked as default. The chosen page is then wrapped in a navigation page.
 */
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : FlyoutPage {
        public MainPage() {
            InitializeComponent();
            // An exception from the default-item lookup is not caught here, so construction fails
            // without a valid default.
            Detail = GetStartupDetailPage().AsNavigationPage();
        }

        private AppPreferencesService Preferences => Dependency.For<AppPreferencesService>();

        private Page GetStartupDetailPage() {
            var lastDrawerPage = Preferences.LastDrawerPage;
            if (!string.IsNullOrEmpty(lastDrawerPage)) {
                try {
                    // Single throws on zero or several matching titles, such as a renamed or
                    // duplicated title; that case is logged and the default is used instead.
                    return FlyoutPage.AllDrawerItems.Single(di => di.Title == lastDrawerPage).Page;
                } catch (InvalidOperationException) {
                    Log.Error(nameof(MainPage), $"{nameof(Preferences.LastDrawerPage)} was set to \"{lastDrawerPage}\", but there was not exactly one drawer item with such a title");
                }
            }

            try {
                return FlyoutPage.PrimaryItems.Single(i => i.IsDefault).Page;
            }
            catch (InvalidOperationException) {
                throw new InvalidOperationException($"There must be exactly one item in the {nameof(FlyoutPage.PrimaryItems)} collection of MasterPage with {nameof(DrawerItem.IsDefault)} set to True");
            }
        }
    }
}
