using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Utility;
using Constants = Gallelio.InspectR.Utility.Constants;
using Microsoft.Extensions.Options;
using Xamarin.Essentials;
using System.Net.Http;
using Gallelio.InspectR.ViewModels;
using Gallelio.InspectR.Exceptions;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Flyout : ContentPage, IDisposable
    {
        #region Private Properties

        /// <summary>
        /// Remembered so its Pushed/Popped handlers can be detached when Detail changes; null when
        /// Detail is not a NavigationPage.
        /// </summary>
        private NavigationPage detailNavigationPage;

        /// <summary>
        /// Resolved on each access rather than cached, so every use goes to the container at that
        /// moment.
        /// </summary>
        private AuthApi AuthApi => Dependency.For<AuthApi>();
        private AuthStorage AuthStorage => Dependency.For<AuthStorage>();
        private AppPreferencesService Preferences => Dependency.For<AppPreferencesService>();
        private GeneralOptions GeneralOptions => Dependency.For<IOptions<GeneralOptions>>().Value;

        #endregion

        #region Public Properties

        public string AppVersionString => "Version " + GeneralOptions.AppVersion;
        /// <summary>
        /// Order is primary, then daily queues, then secondary, matching how the menu lists them.
        /// </summary>
        public IEnumerable<DrawerItem> AllDrawerItems => PrimaryItems.Concat(DailyQueueItems).Concat(SecondaryItems);

        #endregion

        #region Binding Properties

        /// <summary>
        /// Replacing any of the three item collections re-runs RefreshItems so the menu shows the
        /// new set.
        /// </summary>
        public static readonly BindableProperty PrimaryItemsProperty =
            BindableProperty.Create(nameof(PrimaryItems), typeof(ICollection<DrawerItem>), typeof(Flyout), propertyChanged: (bo, o, n) => (bo as Flyout).RefreshItems());

        public ICollection<DrawerItem> PrimaryItems
        {
            get => (ICollection<DrawerItem>)GetValue(PrimaryItemsProperty);
            set => SetValue(PrimaryItemsProperty, value);
        }

        public static readonly BindableProperty SecondaryItemsProperty =
            BindableProperty.Create(nameof(SecondaryItems), typeof(ICollection<DrawerItem>), typeof(Flyout), propertyChanged: (bo, o, n) => (bo as Flyout).RefreshItems());

        public ICollection<DrawerItem> SecondaryItems
        {
            get => (ICollection<DrawerItem>)GetValue(SecondaryItemsProperty);
            set => SetValue(SecondaryItemsProperty, value);
        }

        public static readonly BindableProperty DailyQueueItemsProperty =
            BindableProperty.Create(nameof(DailyQueueItems), typeof(ICollection<DrawerItem>), typeof(Flyout), defaultValueCreator: CreateDailyQueueItemsDefaultValue, propertyChanged: (bo, o, n) => (bo as Flyout).RefreshItems());

        public ICollection<DrawerItem> DailyQueueItems
        {
            get => (ICollection<DrawerItem>)GetValue(DailyQueueItemsProperty);
            set => SetValue(DailyQueueItemsProperty, value);
        }

        /// <summary>
        /// A default value creator gives each Flyout its own collection; a plain default value
        /// would be one instance shared by every Flyout, so queue items would pile up across
        /// instances.
        /// </summary>
        private static object CreateDailyQueueItemsDefaultValue(BindableObject obj)
        {
            return new ObservableCollection<DrawerItem>();
        }

        public static readonly BindableProperty DrawerItemCommandProperty =
            BindableProperty.Create(nameof(DrawerItemCommand), typeof(ICommand), typeof(Flyout));

        public ICommand DrawerItemCommand
        {
            get => (ICommand)GetValue(DrawerItemCommandProperty);
            private set => SetValue(DrawerItemCommandProperty, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// BindingContext is the page itself, so the XAML binds straight to the item collections,
        /// DrawerItemCommand and AppVersionString.
        /// </summary>
        public Flyout()
        {
            InitializeComponent();
            BindingContext = this;
            DrawerItemCommand = new Command(OnDrawerItemCommand);

            // Dynamically add in items that are for the daily queues.
            foreach (var (queueNumber, queueName) in Constants.DailyQueues.AllDailyQueues)
            {
                // One OrdersPage per daily queue is built up front and kept on its DrawerItem, so
                // choosing the same queue again shows the same page instance, and selection can
                // match it by reference.
                var queuePage = new OrdersPage
                {
                    Title = $"{queueName} Queue",
                    FilterMode = OrderFilterMode.DailyQueue,
                    FilterParameter = queueNumber,
                    NoOrdersText = $"No Orders in\n{queueName} Queue",
                };
                DailyQueueItems.Add(new DrawerItem
                {
                    Icon = "\uDB80\uDCED",
                    Title = queueName,
                    Page = queuePage,
                });
            }
        }
        #endregion

        #region Cleanup

        /// <summary>
        /// The items are copied before the collections are cleared, because AllDrawerItems is a
        /// lazy view over them and would be empty by the time the pages are disposed.
        /// </summary>
        public void Dispose()
        {
            var itemsToClear = AllDrawerItems.ToList();
            PrimaryItems.Clear();
            DailyQueueItems.Clear();
            SecondaryItems.Clear();

            foreach (var item in itemsToClear)
            {
                if (item.Page is IDisposable disposablePage)
                {
                    disposablePage.Dispose();
                }
            }
        }

        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only does anything while hosted as the menu of a FlyoutPage; otherwise there is no
            // Detail to track.
            if (!(Parent is FlyoutPage flyoutPage))
                return;

            // Subscribed here and removed in OnDisappearing, so the handler is attached only while
            // the menu is showing.
            flyoutPage.PropertyChanged += OnMasterDetailPropertyChanged;         

            // Check if the detail is a NavigationPage.
            UpdateNavigationBehavior();

            // Set the selected item to the current detail page, if it's one of the items.
            UpdateDrawerItemSelection();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (!(Parent is FlyoutPage flyoutPage))
                return;

            flyoutPage.PropertyChanged -= OnMasterDetailPropertyChanged;
        }

        private void OnMasterDetailPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores events from a FlyoutPage this menu is no longer parented to.
            if (sender != Parent || !(Parent is FlyoutPage))
                return;     

            if (e.PropertyName == nameof(FlyoutPage.Detail))
            {           
                UpdateNavigationBehavior();
                UpdateDrawerItemSelection();
            }
        }

        private void UpdateDrawerItemSelection()
        {
            if (!(Parent is FlyoutPage flyoutPage))
                return;

            // Figure out what the actual detail page is.
            var currentDetailPage = flyoutPage.Detail.AsRealPage();

            var itemsToUpdate = PrimaryItems
                .Concat(DailyQueueItems)
                .Concat(SecondaryItems);

            foreach (var item in itemsToUpdate)
            {
                // Don't bother updating items that don't have an associated page.
                if (item.Page == null)
                    continue;

                // Compared by reference against the unwrapped detail page, so only the item whose
                // own page instance is showing is highlighted; items without a page keep their
                // current state.
                item.IsSelected = (item.Page == currentDetailPage);
            }
        }

        private void UpdateNavigationBehavior()
        {
            if (!(Parent is FlyoutPage flyoutPage))
                return;

            // Unhooks the old NavigationPage first so a replaced Detail stops sending events and
            // the same page is never subscribed twice.
            if (detailNavigationPage != null)
            {
                // Stop listening for previous NavigationPage.
                detailNavigationPage.Pushed -= OnNavigationPageNavigated;
                detailNavigationPage.Popped -= OnNavigationPageNavigated;
            }

            if (flyoutPage.Detail is NavigationPage detailNavigation)
            {
                // Start listening to new NavigationPage.
                detailNavigation.Pushed += OnNavigationPageNavigated;
                detailNavigation.Popped += OnNavigationPageNavigated;
                detailNavigationPage = detailNavigation;
            }
            else
            {
                // By default, we can use a flyout swipe to open the menu.
                flyoutPage.IsGestureEnabled = true;
                detailNavigationPage = null;
            }
        }

        private void OnNavigationPageNavigated(object sender, NavigationEventArgs e)
        {
            // If there's only a single page on the nav stack, then the user is at
            // the "top" of the flyout nav and can open the flyout menu.
            if (!(sender is NavigationPage navigationPage))
                return;

            if (Parent is FlyoutPage flyoutPage)
            {
                // Swipe-to-open is allowed only at the root of the stack, e.g. a count of 2 after
                // a push turns it off and popping back to 1 turns it on again.
                flyoutPage.IsGestureEnabled = (navigationPage.Navigation.NavigationStack.Count == 1);

                // Update currently selected flyout item.
                UpdateDrawerItemSelection();
            }
        }

        #region Event Handlers

        /// <summary>
        /// Runs the item's own action first, then swaps Detail only when the item has a page; items
        /// without a page just run their action.
        /// </summary>
        private void OnDrawerItemCommand(object parameter)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                if (!(parameter is DrawerItem selectedItem))
                    return;
                if (!(Parent is FlyoutPage flyoutPage))
                    return;

                // Perform the item's action.
                selectedItem.OnTapped(this);

                if (selectedItem.Page != null)
                {
                    Log.Activity("Flyout", $"Navigating to new page: {selectedItem.Page.GetType().Name}");

                    // Go to the item's corresponding page and close the flyout menu.
                    // If the user is currently within a NavigationPage, then place the item inside a new
                    // NavigationPage before closing the flyout menu.
                    if (flyoutPage.Detail is NavigationPage)
                    {
                        // Keeps the NavigationPage wrapping when the current Detail has one, so a
                        // navigation bar stays in place after switching pages.
                        flyoutPage.Detail = selectedItem.Page.AsNavigationPage();
                    }
                    else
                    {
                        flyoutPage.Detail = selectedItem.Page;
                    }

                    flyoutPage.IsPresented = false;
                    if (!string.IsNullOrEmpty(selectedItem.Title))
                    {
                        // Saves the title of the page last shown; items with no title are not
                        // saved.
                        await Preferences.SetLastDrawerPageAsync(selectedItem.Title);
                    }
                }
            });
        }

        /// <summary>
        /// Clears the signed-in flag before leaving, then puts LoginPage below the FlyoutPage and
        /// pops, so the Flyout leaves the stack and Back cannot return to it.
        /// </summary>
        private async Task NavigateToLogin()
        {
            if (!(Parent is FlyoutPage flyoutPage))
                return;

            // Tell the app we're no longer signed in.
            AuthStorage.IsSignedIn = false;

            // Insert the login page as the main page.
            flyoutPage.Navigation.InsertPageBefore(Dependency.Inject<LoginPage>(), flyoutPage);
            // Remove all the other pages from the main NavigationPage below it.
            await flyoutPage.Navigation.PopAsync(animated: true);
            // Runs after the pop so the item pages are disposed only once they are off screen.
            Dispose();
        }

        private void OnSettingsTapped(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                Log.Activity("Flyout", "Navigating to settings page");
                await PushPageAsync<SettingsPage>();
            });
        }

        private void OnHelpTapped(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                Log.Activity("Flyout", "Navigating to help page");
                await PushPageAsync<HelpPage>();
            });
        }

        private async Task PushPageAsync<TPage>() where TPage : Page
        {
            // Close the flyout menu.
            if (Parent is FlyoutPage flyoutPage)
            {
                flyoutPage.IsPresented = false;
            }
            // Pushes on this page's own Navigation, on top of the whole FlyoutPage rather than
            // inside Detail, after the menu is closed.
            await Navigation.PushAsync(Dependency.Inject<TPage>());
        }

        private void OnLogOutTapped(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                var confirmLogOut = await DisplayAlert("Confirm Log-out", "Are you sure you wish to log out of the app?",
                    "Log Out", "Cancel");

                if (!confirmLogOut)
                    return;

                Log.Activity("Flyout", "User is logging out of the app");

                // Only ApiCallException is caught; in that case the failure is logged and the user
                // is still sent to sign-in.
                try
                {
                    // Let the user know something is happening.
                    await this.WithActivityMessageAsync("Logging out...", async () =>
                    {
                        // Submit the token to the auth API to be invalidated.
                        await AuthApi.InvalidateTokenAsync();                    
                    });
                }
                catch (ApiCallException apiException)
                {
                    // Log the error, but don't let the user know about it.
                    Log.Error("Flyout", "Exception while logging out:");
                    Log.Error("Flyout", apiException.ToString());
                }

                // No matter what, the user will be taken to the login page.
                await NavigateToLogin();
            });
        }

        #endregion
    }
}
