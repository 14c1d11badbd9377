/*
 * Shows a list of orders from the order repository, narrowed by a filter mode and then by a search
 * text, and keeps the drawer badge count in step with it. The constructor subscribes to repository
 * changes and to the view model's refresh command. OnAppearing syncs if the repository needs it
 * and then calls PopulateOrdersAsync, which loads, filters and searches the orders and hooks each
 * order's Deleting event. The flags hasAppeared, isPopulatingOrders and needsRefresh decide
 * whether a change notification repopulates now, later, or only recounts the badge. OnDisappearing
 * empties the list after a short delay, which a quick return to the page cancels.
 */
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Converters.Multi;
using Gallelio.InspectR.Effects;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Extensions.Xaml;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.UI.Controls.Order;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI.Controls;
using Gallelio.InspectR.Utility.UI.Pages;
using Gallelio.InspectR.ViewModels;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersPage : DrawerPage, IDisposable
    {
        #region Constants
        /// <summary>
        /// Quiet time after the last keystroke before a search runs; keys typed at 0, 100 and 200
        /// ms give one search at about 450 ms.
        /// </summary>
        private const int SearchDelayMs = 250;
        #endregion

        #region Fields
        /// <summary>
        /// The filtered but unsearched orders from the last populate. Searches run over this list,
        /// and its orders carry the Deleting handler.
        /// </summary>
        private IEnumerable<Order> allOrders = Enumerable.Empty<Order>();
        /// <summary>
        /// A new timer is made for each keystroke. Its Elapsed event is raised off the main thread.
        /// </summary>
        private System.Timers.Timer? searchTimer;
        /// <summary>
        /// Set while OnDisappearing waits to clear the list; OnAppearing cancels it so the list
        /// survives a quick return.
        /// </summary>
        private CancellationTokenSource? cancelClearOrdersSource;
        /// <summary>
        /// The detail page pushed last. It is disposed when another order is opened, when this page
        /// appears again, or on Dispose.
        /// </summary>
        private OrderPage? lastOrderPage;
        private IDisposable? ordersSubscription;
        /// <summary>
        /// True from OnAppearing until OnDisappearing. While it is false, PopulateOrdersAsync
        /// returns at once and change notifications only recount the badge.
        /// </summary>
        private bool hasAppeared;
        private bool isPopulatingOrders;
        /// <summary>
        /// Set when a change arrives during a sync or a populate. OnRefresh or the end of
        /// PopulateOrdersAsync clears it and runs one more populate without the sync-on-empty step.
        /// </summary>
        private bool needsRefresh;
        private OrdersPage Self;
        private CustomBorderEntry SearchBox;
        #endregion

        #region Bindable properties
        /// <summary>
        /// Picks the subset that FilterOrders keeps. It has no change callback, so a new value
        /// takes effect at the next populate.
        /// </summary>
        public static readonly BindableProperty FilterModeProperty = BindableProperty.Create(
            propertyName: nameof(FilterMode),
            returnType: typeof(OrderFilterMode),
            declaringType: typeof(OrdersPage),
            defaultValue: OrderFilterMode.None,
            defaultBindingMode: BindingMode.TwoWay
            );

        /// <summary>
        /// The daily queue id. The DailyQueue mode requires it; without it FilterOrders throws.
        /// </summary>
        public static readonly BindableProperty FilterParameterProperty = BindableProperty.Create(
            propertyName: nameof(FilterParameter),
            returnType: typeof(int?),
            declaringType: typeof(OrdersPage),
            defaultBindingMode: BindingMode.TwoWay
            );

        public static readonly BindableProperty NoOrdersTextProperty = BindableProperty.Create(
            propertyName: nameof(NoOrdersText),
            returnType: typeof(string),
            declaringType: typeof(OrdersPage),
            defaultBindingMode: BindingMode.TwoWay
            );

        /// <summary>
        /// The header label binds these names by path against the binding context, the view model,
        /// so it reads the view model's counts.
        /// </summary>
        public static readonly BindableProperty TotalOrderCountProperty = BindableProperty.Create(
            propertyName: nameof(TotalOrderCount),
            returnType: typeof(int),
            declaringType: typeof(OrdersPage),
            defaultBindingMode: BindingMode.TwoWay
            );

        public static readonly BindableProperty VisibleOrderCountProperty = BindableProperty.Create(
            propertyName: nameof(VisibleOrderCount),
            returnType: typeof(int),
            declaringType: typeof(OrdersPage),
            defaultBindingMode: BindingMode.TwoWay
            );

        public OrderFilterMode FilterMode
        {
            get => (OrderFilterMode)GetValue(FilterModeProperty);
            set => SetValue(FilterModeProperty, value);
        }

        public int? FilterParameter
        {
            get => (int?)GetValue(FilterParameterProperty);
            set => SetValue(FilterParameterProperty, value);
        }

        public string NoOrdersText
        {
            get => (string)GetValue(NoOrdersTextProperty);
            set => SetValue(NoOrdersTextProperty, value);
        }

        public int TotalOrderCount
        {
            get => (int)GetValue(TotalOrderCountProperty);
            set => SetValue(TotalOrderCountProperty, value);
        }

        public int VisibleOrderCount
        {
            get => (int)GetValue(VisibleOrderCountProperty);
            set => SetValue(VisibleOrderCountProperty, value);
        }
        #endregion

        #region Constructor
        public OrdersPage() : base()
        {
            Model = Dependency.Inject<OrdersViewModel>();
            BindingContext = Model;
            HasDrawerItemCount = true;
            allOrders = Enumerable.Empty<Order>();

            // The subscription is made before the page appears, so early notifications reach
            // OnOrdersChanged while hasAppeared is false and only update the badge count.
            ordersSubscription = OrdersRepo.Subscribe(OnOrdersChanged);
            // Pull-to-refresh runs OnRefresh through this event.
            Model.RefreshCommand.Invoked += OnRefresh;

            InitializeComponent();
        }

        // Only the subscription: the rest of Dispose raises binding events, which must not run on the finalizer thread.
        ~OrdersPage() => ordersSubscription?.Dispose();
        #endregion

        #region IDisposable
        public void Dispose()
        {
            ordersSubscription?.Dispose();
            ordersSubscription = null;

            // Disposes the open detail page before the list is emptied.
            lastOrderPage?.Dispose();
            lastOrderPage = null;

            allOrders = Enumerable.Empty<Order>();
            // Assigning the empty sequence clears the bound list on screen.
            Model.Orders = allOrders;
        }
        #endregion

        #region Properties
        protected IKeyboardService Keyboard => Dependency.For<IKeyboardService>();
        protected OrdersRepository OrdersRepo => Dependency.For<OrdersRepository>();
        protected PhotoService PhotoService => Dependency.For<PhotoService>();

        public OrdersViewModel Model { get; }
        #endregion

        #region Event handlers
        protected override void OnAppearing() => AsyncHelper.SafeAsyncVoid(async () =>
        {
            // The pending clear from OnDisappearing is cancelled first, so the list stays when the
            // page returns within 500 ms.
            cancelClearOrdersSource?.Cancel();
            lastOrderPage?.Dispose();
            lastOrderPage = null;
            // Must be set before PopulateOrdersAsync, which returns early while it is false.
            hasAppeared = true;
            base.OnAppearing();

            if (OrdersRepo.NeedsUpdate)
            {
                await this.WithActivityMessageAsync("Refreshing orders...please wait", () => OrdersRepo.SynchronizeAsync());
            }
            // updateIfEmpty is true, so an empty store triggers one sync and a reload.
            await PopulateOrdersAsync(true);
        });

        protected override void OnDisappearing() => AsyncHelper.SafeAsyncVoid(async () =>
        {
            base.OnDisappearing();
            hasAppeared = false;

            try
            {
                cancelClearOrdersSource?.Cancel();
                cancelClearOrdersSource = new CancellationTokenSource();
                // OnAppearing cancels this wait, which throws TaskCanceledException; that is
                // caught below and the list is kept.
                await Task.Delay(500, cancelClearOrdersSource.Token);
                allOrders = Model.Orders = Enumerable.Empty<Order>();
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                cancelClearOrdersSource = null;
            }
        }, true);

        private void OnSearchTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer raises Elapsed on a worker thread, so the view model is updated on the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Timers.Timer repeats by default, so it is stopped here to search only once per
                // pause in typing.
                searchTimer?.Stop();
                searchTimer = null;

                Model.Orders = GetSearchResults();
            });
        }

        private void OnRefresh(object? sender, object? e) => AsyncHelper.SafeAsyncVoid(async () =>
        {
            try
            {
                // While this is true, change notifications raised by the sync only set
                // needsRefresh. This way, say, twenty updated orders lead to one populate after
                // the sync, not twenty.
                Model.IsRefreshing = true;
                await OrdersRepo.SynchronizeAsync();
            }
            catch (Exception ex)
            {
                await ErrorUtility.ShowErrorMessageAsync(ex);
            }
            finally
            {
                Model.IsRefreshing = false;
            }

            if (needsRefresh)
            {
                needsRefresh = false;
                await PopulateOrdersAsync(updateIfEmpty: false);
            }
        });

        private IEnumerable<Order> GetSearchResults() => OrdersRepo.SearchOrders(allOrders, Model.SearchFilter);

        private async Task PopulateOrdersAsync(bool updateIfEmpty = true)
        {
            // This guards against re-entry from overlapping change notifications; one that comes
            // meanwhile is taken up once the running populate ends. It also skips work while the
            // page is hidden, where OnOrdersChanged updates only the badge count.
            if (isPopulatingOrders || !hasAppeared)
            {
                // A pending change is queued only when a populate is running. A hidden page queues
                // nothing, because OnAppearing repopulates anyway.
                needsRefresh |= isPopulatingOrders;
                return;
            }

            isPopulatingOrders = true;

            try
            {
                // Handlers are detached from the previous list before it is replaced, so an order
                // shown again does not collect a second Deleting handler. They sit on every order
                // the search picks from, so an order a later search shows has one too.
                foreach (var o in allOrders)
                {
                    o.Deleting -= OrderWillDelete;
                }

                var storedOrders = await OrdersRepo.AllOrders();

                // Copies the store's results once, so Any and the filter below do not query the
                // store again.
                var orders = storedOrders.ToList().AsEnumerable();

                // An empty store triggers one sync and a reload from the store. An ApiCallException is
                // shown and leaves the list empty. Other exceptions propagate, and the finally
                // block still clears the flag.
                if (!orders.Any() && updateIfEmpty)
                {
                    try
                    {
                        storedOrders = await this.WithActivityMessageAsync("Loading orders...", async () =>
                        {
                            await OrdersRepo.SynchronizeAsync();
                            return await OrdersRepo.AllOrders(fetchIfNeeded: true);
                        });

                        // The reloaded list may still be empty. The UI then shows an empty list.
                        orders = storedOrders;
                    }
                    catch (ApiCallException ex)
                    {
                        await ErrorUtility.ShowErrorMessageAsync(ex);
                    }
                }

                // ToList runs the filter once, so the count and the search below share one result.
                orders = FilterOrders(orders).ToList();

                allOrders = orders;
                // Both counts are the filtered total before search. For example, 30 stored orders,
                // 12 in ToUpload mode and 3 matching the search give a total and badge of 12, with
                // 3 orders shown.
                Model.TotalOrderCount = DrawerItemCount = orders.Count();
                Model.Orders = GetSearchResults();

                foreach (var o in allOrders)
                {
                    o.Deleting += OrderWillDelete;
                }
            }
            finally
            {
                isPopulatingOrders = false;
            }

            // Runs once more for changes that came in during this populate. During a refresh,
            // OnRefresh takes that run over instead.
            if (needsRefresh && !Model.IsRefreshing)
            {
                needsRefresh = false;
                await PopulateOrdersAsync(updateIfEmpty: false);
            }

            GC.Collect(GC.MaxGeneration);
        }

        /// <summary>
        /// Removes the order only from the shown list; allOrders keeps it until the next populate.
        /// A new list is assigned so the binding sees a changed value. An order hidden by the
        /// search keeps its handler.
        /// </summary>
        private void OrderWillDelete(object? sender, EventArgs e)
        {
            if (sender is Order order && Model.Orders.Contains(order))
            {
                var orders = Model.Orders.ToList();
                orders.Remove(order);
                Model.Orders = orders;
                order.Deleting -= OrderWillDelete;
            }
        }

        private IEnumerable<Order> FilterOrders(IEnumerable<Order> orders)
        {
            IEnumerable<Order> results;
            switch (FilterMode)
            {
                case OrderFilterMode.ToInspect:
                    // Keeps orders where some required label has fewer photos than its required
                    // count. For example, a label that needs 3 photos but has 2.
                    results = orders.ToList().Where(o => o.PhotoLabels.Any(i => i.Required && i.Photos.Count() < i.RequiredCount));
                    break;

                case OrderFilterMode.ToUpload:
                    // Keeps orders with at least one photo not yet uploaded where every required
                    // label is complete.
                    results = orders.ToList().Where(o => o.Photos.Any(p => !p.HasBeenUploaded) && o.PhotoLabels.All(i => !i.Required || i.Photos.Count() >= i.RequiredCount));
                    break;

                case OrderFilterMode.InProgress:
                    // Keeps orders with unuploaded photos and at least one incomplete required
                    // label. Such orders also match ToInspect.
                    results = orders.ToList().Where(o => o.Photos.Any(p => !p.HasBeenUploaded) && !o.PhotoLabels.All(i => !i.Required || i.Photos.Count() >= i.RequiredCount));
                    break;

                case OrderFilterMode.DailyQueue:
                    if (FilterParameter == null)
                    {
                        throw new InvalidOperationException($"{nameof(FilterParameter)} must be set when using {nameof(OrderFilterMode.DailyQueue)} filter mode");
                    }
                    // Sorted by queue sequence. FilterParameter is read inside the lambda, so its
                    // value is taken each time the result is enumerated.
                    results = orders.ToList().Where(o => o.DailyQueueId == FilterParameter).OrderBy(o => o.DailyQueueSequence);
                    break;

                default:
                    // Covers None and any other mode: orders pass through unfiltered.
                    results = orders;
                    break;
            }

            return results;
        }

        private void OnOrdersChanged(IRealmCollection<Order> sender, ChangeSet changes, Exception error) => AsyncHelper.SafeAsyncVoid(async () =>
        {
            if (Model.IsRefreshing)
            {
                needsRefresh = true;
                return;
            }

            if (hasAppeared)
            {
                // updateIfEmpty is false, so a store emptied by a change does not start a sync.
                await PopulateOrdersAsync(updateIfEmpty: false);
            }
            else
            {
                IEnumerable<Order> orders = await OrdersRepo.AllOrders();
                orders = FilterOrders(orders);
                // Counting enumerates the lazy filter once. The list itself is left as it was.
                DrawerItemCount = orders.Count();
            }
        });

        private void OnSearchBoxChanged(object sender, TextChangedEventArgs e)
        {
            /* Rather than just updating search results immediately with
             * every keystroke, a countdown timer prevents triggering too
             * many updates sequentially.
             */

            searchTimer?.Stop();
            // The previous timer is stopped and replaced, so only the last keystroke's timer
            // reaches OnSearchTimerElapsed.
            searchTimer = new System.Timers.Timer(SearchDelayMs);
            searchTimer.Elapsed += OnSearchTimerElapsed;
            searchTimer.Start();
        }

        private void OnClearButtonClicked(object sender, EventArgs e)
        {
            // The entry's text binding passes this to the search box, whose TextChanged restarts
            // the timer. The full list returns after the delay.
            Model.SearchFilter = "";
            SearchBox.Focus();
        }

        private void OnOrderSelected(object sender, OrderSelectedEventArgs e) => AsyncHelper.SafeAsyncVoid(async () =>
        {
            Log.Activity(nameof(OrdersPage), "Opening order " + e.Order.PolicyNumberDisplay);

            var nextOrderPage = new OrderPage
            {
                OrderCode = e.Order.ConfirmationCode
            };

            lastOrderPage?.Dispose();
            lastOrderPage = nextOrderPage;

            // The list's IsEnabled is bound to the inverse of this flag, so it cannot be tapped
            // while the page is being pushed.
            Model.IsLoadingOrder = true;
            await Navigation.PushAsync(nextOrderPage);
            Model.IsLoadingOrder = false;
        });

        private void OnUploadAllClicked(object sender, EventArgs e) => AsyncHelper.SafeAsyncVoid(async () =>
        {
            // Counts come from allOrders, the filtered list, so orders hidden by the search are
            // included in the upload too.
            var total = allOrders.Count();
            var photos = allOrders.SelectMany(o => o.Photos).Count(p => !p.HasBeenUploaded);

            if (await DisplayAlert("Upload All Photos", $"Are you sure you want to upload {photos} total photos for {total} orders?", "Upload", "Cancel"))
            {
                var canUpload = await PhotoService.ConfirmUploadIfNeededAsync(this);

                // When the confirmation is refused, nothing is uploaded.
                if (!canUpload)
                {
                    return;
                }

                var result = await PhotoService.UploadBulkPhotosAsync(allOrders, this);

                // When the upload did not complete, no message is shown and the list is not
                // reloaded.
                if (result.Completed)
                {
                    // For example, 40 photos with 3 exceptions log 37 of 40 uploaded and show that
                    // 3 out of 40 failed.
                    if (result.Exceptions.Any())
                    {
                        Log.Activity(nameof(OrderPage), $"{result.TotalPhotos - result.Exceptions.Count} of {result.TotalPhotos} photos were uploaded");
                        await DisplayAlert("Error", $"{result.Exceptions.Count} out of {result.TotalPhotos} photos failed to upload", "OK");
                    }
                    else
                    {
                        Log.Activity(nameof(OrderPage), $"{result.TotalPhotos} photos were uploaded");
                        await DisplayAlert("Success", $"{result.TotalPhotos} photos were successfully uploaded", "OK");
                    }

                    // Reloads the list, so orders that no longer match the filter after the upload
                    // drop out.
                    await PopulateOrdersAsync(updateIfEmpty: true);
                }
            }
        });

        private void OnOrdersListTapped(object sender, EventArgs e)
        {
            // List items are disabled while the keyboard is open, so a tap on the list only closes
            // the keyboard.
            if (Keyboard.IsKeyboardOpen)
            {
                SearchBox.Unfocus();
                Keyboard.DismissKeyboard();
            }
        }
        #endregion

        /// <summary>
        /// Builds the page in code: a title-bar search field bound to SearchFilter, a header with
        /// the title and counts, the orders list bound to the view model, and an upload-all button
        /// shown only in ToUpload mode while the list has orders. Resource throws
        /// KeyNotFoundException when neither the page nor the application defines the key.
        /// </summary>
        private void InitializeComponent()
        {
            // TryGetValue also searches the theme dictionaries merged from their files, which the indexer
            // does not.
            object Resource(string key) => Resources.TryGetValue(key, out var value) || Application.Current.Resources.TryGetValue(key, out value) ? value : throw new KeyNotFoundException(key);
            BindingBase ThemeColor(string key) => new ThemeColorExtension { Key = key }.ProvideValue(null);

            Visual = VisualMarker.Material;
            Padding = new Thickness(0);

            var ordersShownTextConverter = new StringFormatConverter { Template = "{0} of {1} orders shown" };
            Resources.Add("OrdersShownTextConverter", ordersShownTextConverter);

            var equalsToUploadConverter = new ComparisonConverter { ComparisonMode = ComparisonMode.EqualTo };
            equalsToUploadConverter.SetValue(ComparisonConverter.ComparisonValueProperty, OrderFilterMode.ToUpload);
            Resources.Add("EqualsToUploadConverter", equalsToUploadConverter);

            // Title bar search field
            var searchIcon = new FontImageSource
            {
                FontFamily = (OnPlatform<string>)Resource("MaterialIconFont"),
                Glyph = "\uDB80\uDF49",
                Size = 24
            };
            searchIcon.SetBinding(FontImageSource.ColorProperty, ThemeColor("ThemeNavigationBarTextSecondary"));

            var searchBox = new CustomBorderEntry
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(CustomBorderEntry)),
                Placeholder = "Search...",
                Visual = VisualMarker.Default,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, -2),
                ReturnType = ReturnType.Done
            };
            searchBox.SetBinding(Entry.TextProperty, new Binding("SearchFilter"));
            searchBox.SetBinding(Entry.PlaceholderColorProperty, ThemeColor("ThemeNavigationBarTextSecondary"));
            searchBox.SetBinding(Entry.TextColorProperty, ThemeColor("ThemeNavigationBarTextPrimary"));
            searchBox.SetValue(CustomBorderEntry.BorderColorProperty, Color.Transparent);
            searchBox.TextChanged += OnSearchBoxChanged;

            Self = this;
            SearchBox = searchBox;
            SearchBox.StyleId = nameof(SearchBox);

            var clearButton = new IconButton { VerticalOptions = LayoutOptions.CenterAndExpand };
            clearButton.SetValue(IconButton.IconProperty, "\uDB80\uDD56");
            clearButton.SetBinding(Button.TextColorProperty, ThemeColor("ThemeNavigationBarTextSecondary"));
            clearButton.SetBinding(MaterialButton.RippleColorProperty, ThemeColor("ThemeNavigationBarButtonRipple"));
            clearButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchFilter", converter: (IValueConverter)Resource("StringVisibilityConverter")));
            clearButton.Clicked += OnClearButtonClicked;

            var searchFrame = new Frame
            {
                BackgroundColor = (Color)Resource("ThemeAccent"),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                CornerRadius = 20,
                Margin = Device.RuntimePlatform == Device.Android
                    ? new Thickness(0, 0, (double)Resource("BackButtonEquivalentMarginWithContextMenu"), 0)
                    : default(Thickness),
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(12, 0, 8, 0),
                    Children =
                    {
                        new Image { Source = searchIcon },
                        searchBox,
                        clearButton
                    }
                }
            };
            NavigationPage.SetTitleView(this, searchFrame);

            // Header with title and order count
            var titleLabel = new Label { HorizontalOptions = LayoutOptions.Center };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title", source: this));
            titleLabel.SetBinding(Label.TextColorProperty, ThemeColor("ThemeNavigationBarTextPrimary"));

            var separatorLabel = new Label { Text = "|", HorizontalOptions = LayoutOptions.Center };
            separatorLabel.SetBinding(Label.TextColorProperty, ThemeColor("ThemeNavigationBarTextSecondary"));

            var ordersShownLabel = new Label { HorizontalOptions = LayoutOptions.Center };
            ordersShownLabel.SetBinding(Label.TextColorProperty, ThemeColor("ThemeNavigationBarTextPrimary"));
            ordersShownLabel.SetBinding(Label.TextProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)Resource("OrdersShownTextConverter"),
                Bindings =
                {
                    new Binding("VisibleOrderCount"),
                    new Binding("TotalOrderCount")
                }
            });

            var headerFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 0,
                Padding = new Thickness(0),
                BackgroundColor = (Color)Resource("ThemePrimary"),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(8, 0, 8, 8),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Children = { titleLabel, separatorLabel, ordersShownLabel }
                }
            };

            // Orders list
            var ordersList = new OrdersList { VerticalOptions = LayoutOptions.FillAndExpand };
            AbsoluteLayout.SetLayoutBounds(ordersList, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(ordersList, AbsoluteLayoutFlags.All);
            ordersList.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsLoadingOrder", converter: (IValueConverter)Resource("InvertConverter")));
            ordersList.SetBinding(OrdersList.ListItemsEnabledProperty, new Binding("Keyboard.IsKeyboardOpen", converter: (IValueConverter)Resource("InvertConverter")));
            ordersList.SetBinding(OrdersList.OrdersProperty, new Binding("Orders"));
            ordersList.SetBinding(OrdersList.IsRefreshingProperty, new Binding("IsRefreshing"));
            ordersList.SetBinding(OrdersList.RefreshCommandProperty, new Binding("RefreshCommand"));
            ordersList.SetBinding(OrdersList.NoOrdersTextProperty, new Binding("NoOrdersText", source: this));
            ordersList.OrderSelected += OnOrderSelected;
            var ordersListTap = new TapGestureRecognizer();
            ordersListTap.Tapped += OnOrdersListTapped;
            ordersList.GestureRecognizers.Add(ordersListTap);

            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0,
                Children = { headerFrame, ordersList }
            };
            AbsoluteLayout.SetLayoutBounds(contentLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(contentLayout, AbsoluteLayoutFlags.All);

            // Upload all button
            var uploadAllButton = new MaterialButton
            {
                BackgroundColor = (Color)Resource("ThemePrimary"),
                WidthRequest = 72,
                HeightRequest = 72,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Resource("MaterialIconFont"),
                    Glyph = "\uDB81\uDD52",
                    Color = Color.White,
                    Size = 30
                }
            };
            uploadAllButton.SetValue(MaterialButton.IsCircularProperty, true);
            uploadAllButton.SetValue(MaterialButton.RippleColorProperty, new Color(1, 1, 1, 0.2f));
            uploadAllButton.SetValue(MaterialButton.ElevationProperty, 5f);
            uploadAllButton.SetValue(Tooltip.TooltipTextProperty, "Upload all orders");
            uploadAllButton.Clicked += OnUploadAllClicked;

            var uploadBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16),
                InputTransparent = true,
                CascadeInputTransparent = false,
                Children = { uploadAllButton }
            };
            AbsoluteLayout.SetLayoutBounds(uploadBar, new Rectangle(0.5, 1, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(uploadBar, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            uploadBar.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)Resource("AndConverter"),
                Bindings =
                {
                    new Binding("FilterMode", converter: (IValueConverter)Resource("EqualsToUploadConverter"), source: this),
                    new Binding("Orders", converter: (IValueConverter)Resource("CollectionNotEmptyConverter"))
                }
            });

            Content = new AbsoluteLayout
            {
                Children = { contentLayout, uploadBar }
            };
        }
    }
}
