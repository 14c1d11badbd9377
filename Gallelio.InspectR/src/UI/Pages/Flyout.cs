/*
 * Builds the flyout menu page entirely in code: a header, three lists of drawer items (fixed order
 * filters, one entry per daily queue, and Settings/Help/Log Out actions) and a version label.
 * Every item is rendered by one shared template, and its tap runs DrawerItemCommand with the item
 * itself as the parameter. When the page's parent is a FlyoutPage, it listens for Detail changes
 * and for pushes and pops on a NavigationPage detail. It uses them to mark the item whose page is
 * showing and to allow the open-menu swipe only at the root of the stack. Logging out swaps in the
 * login page and then disposes the menu and its pages.
 */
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
using INameScope = Xamarin.Forms.Internals.INameScope;
using NameScope = Xamarin.Forms.Internals.NameScope;
using Application = Xamarin.Forms.Application;
using VisualElement = Xamarin.Forms.VisualElement;
using FFImageLoading.Svg.Forms;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Extensions.Xaml;
using Gallelio.InspectR.Utility.UI.Controls;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Flyout : ContentPage, IDisposable
    {
        #region Private Properties

        /// <summary>
        /// The NavigationPage whose Pushed/Popped events are currently handled; kept so
        /// UpdateNavigationBehavior can unhook it before hooking a replacement detail.
        /// </summary>
        private NavigationPage detailNavigationPage;

        /// <summary>
        /// Each of these getters resolves its service through Dependency.For on every access;
        /// nothing is stored on the page.
        /// </summary>
        private AuthApi AuthApi => Dependency.For<AuthApi>();
        private AuthStorage AuthStorage => Dependency.For<AuthStorage>();
        private AppPreferencesService Preferences => Dependency.For<AppPreferencesService>();
        private GeneralOptions GeneralOptions => Dependency.For<IOptions<GeneralOptions>>().Value;

        #endregion

        /// <summary>
        /// The page itself, registered as "Page" so the item template can bind DrawerItemCommand.
        /// </summary>
        private Flyout Page;

        #region Public Properties

        public string AppVersionString => "Version " + GeneralOptions.AppVersion;
        /// <summary>
        /// Same order as on screen: primary, daily queues, secondary. The sequence is lazy over the
        /// live collections, so callers that change them must take a snapshot first.
        /// </summary>
        public IEnumerable<DrawerItem> AllDrawerItems => PrimaryItems.Concat(DailyQueueItems).Concat(SecondaryItems);

        #endregion

        #region Binding Properties

        /// <summary>
        /// Replacing any of the three item collections re-runs RefreshItems so the menu shows the
        /// new set. defaultValueCreator runs per instance, so each Flyout gets its own empty
        /// collection; a plain defaultValue would share one list across every page using this
        /// property.
        /// </summary>
        public static readonly BindableProperty PrimaryItemsProperty =
            BindableProperty.Create(nameof(PrimaryItems), typeof(ICollection<DrawerItem>), typeof(Flyout), propertyChanged: (bindable, oldValue, newValue) => (bindable as Flyout).RefreshItems(),
            defaultValueCreator: bindable => new ObservableCollection<DrawerItem>());

        /// <summary>
        /// Only assigning a new collection runs RefreshItems; adding to or removing from the
        /// existing one does not, though the bound FlexLayout still shows the change through the
        /// ObservableCollection's notifications.
        /// </summary>
        public ICollection<DrawerItem> PrimaryItems
        {
            get => (ICollection<DrawerItem>)GetValue(PrimaryItemsProperty);
            set => SetValue(PrimaryItemsProperty, value);
        }

        public static readonly BindableProperty SecondaryItemsProperty =
            BindableProperty.Create(nameof(SecondaryItems), typeof(ICollection<DrawerItem>), typeof(Flyout), propertyChanged: (bindable, oldValue, newValue) => (bindable as Flyout).RefreshItems(),
            defaultValueCreator: bindable => new ObservableCollection<DrawerItem>());

        public ICollection<DrawerItem> SecondaryItems
        {
            get => (ICollection<DrawerItem>)GetValue(SecondaryItemsProperty);
            set => SetValue(SecondaryItemsProperty, value);
        }

        /// <summary>
        /// Same behaviour as the other two item properties, with the default collection made by a
        /// named method instead of a lambda.
        /// </summary>
        public static readonly BindableProperty DailyQueueItemsProperty =
            BindableProperty.Create(nameof(DailyQueueItems), typeof(ICollection<DrawerItem>), typeof(Flyout), defaultValueCreator: CreateDailyQueueItemsDefaultValue, propertyChanged: (bindable, oldValue, newValue) => (bindable as Flyout).RefreshItems());

        public ICollection<DrawerItem> DailyQueueItems
        {
            get => (ICollection<DrawerItem>)GetValue(DailyQueueItemsProperty);
            set => SetValue(DailyQueueItemsProperty, value);
        }

        private static object CreateDailyQueueItemsDefaultValue(BindableObject obj)
        {
            return new ObservableCollection<DrawerItem>();
        }

        /// <summary>
        /// The item template binds its tap gesture to this with the page as source. The setter is
        /// private, so only the constructor assigns it.
        /// </summary>
        public static readonly BindableProperty DrawerItemCommandProperty =
            BindableProperty.Create(nameof(DrawerItemCommand), typeof(ICommand), typeof(Flyout));

        public ICommand DrawerItemCommand
        {
            get => (ICommand)GetValue(DrawerItemCommandProperty);
            private set => SetValue(DrawerItemCommandProperty, value);
        }

        #endregion

        #region Constructor

        public Flyout()
        {
            // Must run first: it fills PrimaryItems and SecondaryItems and creates the
            // "PrimaryItems", "DailyQueueItems" and "SecondaryItems" bindings that BindingContext
            // = this then resolves against this page.
            InitializeComponent();
            BindingContext = this;
            DrawerItemCommand = new Command(OnDrawerItemCommand);

            // Dynamically add in items that are for the daily queues.
            foreach (var (queueNumber, queueName) in Constants.DailyQueues.AllDailyQueues)
            {
                // One OrdersPage per daily queue, filtered by that queue's number. Added after the
                // lists are bound, so they appear through the collection's change notifications.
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

        /// <summary>
        /// Registers the page as "Page" in its name scope, fills the resources, creates the items
        /// and builds the layout. The converters are added before DrawerItemTemplate so that
        /// FindResource can find them in the page's own resources whenever the template builds an
        /// item.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("Page", this);
            if (StyleId == null)
            {
                StyleId = "Page";
            }
            Page = this;

            Visual = VisualMarker.Material;
            Title = "InspectR";
            SetBinding(BackgroundColorProperty, CreateThemeColorBinding("ThemeBackgroundPrimary"));
            Padding = new Thickness(0);
            IconImageSource = new FontImageSource
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialIconFont"],
                Glyph = "\uDB80\uDF5C",
                Color = Color.White,
                Size = 24
            };

            Resources.Add("DrawerItemCornerRadiusConverter", new BooleanSelectorConverter<float>
            {
                ValueWhenFalse = 28f,
                ValueWhenTrue = 0f
            });
            Resources.Add("DrawerItemPaddingConverter", new BooleanSelectorConverter<Thickness>
            {
                ValueWhenFalse = new Thickness(28, 0, 0, 0),
                ValueWhenTrue = new Thickness(0)
            });
            Resources.Add("DrawerItemMarginConverter", new BooleanSelectorConverter<Thickness>
            {
                ValueWhenFalse = new Thickness(-28, 0, 12, 0),
                ValueWhenTrue = new Thickness(0)
            });
            Resources.Add("DrawerItemTemplate", new DataTemplate(LoadDrawerItemTemplate));

            var allOrdersPage = new OrdersPage { Title = "All Orders" };
            allOrdersPage.SetValue(OrdersPage.NoOrdersTextProperty, "No Orders");
            PrimaryItems.Add(new DrawerItem
            {
                Title = "All Orders",
                Icon = "\uDB81\uDD72",
                IsDefault = true,
                Page = allOrdersPage
            });

            var toInspectPage = new OrdersPage { Title = "Ready to Inspect" };
            toInspectPage.SetValue(OrdersPage.FilterModeProperty, OrderFilterMode.ToInspect);
            toInspectPage.SetValue(OrdersPage.NoOrdersTextProperty, "No Orders\nReady to Inspect");
            PrimaryItems.Add(new DrawerItem
            {
                Title = "Ready to Inspect",
                Icon = "\uDB80\uDD4C",
                Page = toInspectPage
            });

            var inProgressPage = new OrdersPage { Title = "In Progress" };
            inProgressPage.SetValue(OrdersPage.FilterModeProperty, OrderFilterMode.InProgress);
            inProgressPage.SetValue(OrdersPage.NoOrdersTextProperty, "No Orders\nIn Progress");
            PrimaryItems.Add(new DrawerItem
            {
                Title = "In Progress",
                Icon = "\uDB82\uDE38",
                Page = inProgressPage
            });

            var toUploadPage = new OrdersPage { Title = "Ready to Upload" };
            toUploadPage.SetValue(OrdersPage.FilterModeProperty, OrderFilterMode.ToUpload);
            toUploadPage.SetValue(OrdersPage.NoOrdersTextProperty, "No Orders\nReady to Upload");
            PrimaryItems.Add(new DrawerItem
            {
                Title = "Ready to Upload",
                Icon = "\uDB81\uDD52",
                Page = toUploadPage
            });

            var settingsItem = new DrawerItem
            {
                IsFullWidth = true,
                Title = "Settings",
                Icon = "\uDB82\uDCBB"
            };
            settingsItem.Tapped += OnSettingsTapped;
            SecondaryItems.Add(settingsItem);

            var helpItem = new DrawerItem
            {
                IsFullWidth = true,
                Title = "Help & Support",
                Icon = "\uDB81\uDE25"
            };
            helpItem.Tapped += OnHelpTapped;
            SecondaryItems.Add(helpItem);

            var logOutItem = new DrawerItem
            {
                IsFullWidth = true,
                Title = "Log Out",
                Icon = "\uDB80\uDF43"
            };
            logOutItem.Tapped += OnLogOutTapped;
            SecondaryItems.Add(logOutItem);

            var root = new StackLayout { Spacing = 0 };
            root.SetBinding(BackgroundColorProperty, CreateThemeColorBinding("ThemeBackgroundPrimary"));

            var header = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 180 : 150
            };

            var headerBackground = new Image
            {
                Source = "background.jpg",
                Aspect = Aspect.AspectFill
            };
            AbsoluteLayout.SetLayoutBounds(headerBackground, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(headerBackground, AbsoluteLayoutFlags.All);
            header.Children.Add(headerBackground);

            var headerContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16),
                Spacing = 16,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 30, 0, 0) : new Thickness(0)
            };
            AbsoluteLayout.SetLayoutBounds(headerContent, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(headerContent, AbsoluteLayoutFlags.All);

            headerContent.Children.Add(new SvgCachedImage
            {
                WidthRequest = 56,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("MillenniumLogo.svg")
            });

            var headerText = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var appNameLabel = new Label { Text = "InspectR" };
            appNameLabel.SetBinding(Label.TextColorProperty, CreateThemeColorBinding("ThemeNavigationBarTextPrimary"));
            appNameLabel.FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
            headerText.Children.Add(appNameLabel);

            var copyrightLabel = new Label { Text = Constants.Copyright };
            copyrightLabel.SetBinding(Label.TextColorProperty, CreateThemeColorBinding("ThemeNavigationBarTextPrimary"));
            copyrightLabel.LineBreakMode = LineBreakMode.WordWrap;
            headerText.Children.Add(copyrightLabel);

            headerContent.Children.Add(headerText);
            header.Children.Add(headerContent);
            root.Children.Add(header);

            var scrollView = new ScrollView();
            var menu = new StackLayout();

            var primaryList = new FlexLayout();
            primaryList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("PrimaryItems"));
            BindableLayout.SetItemTemplate(primaryList, (DataTemplate)Resources["DrawerItemTemplate"]);
            primaryList.Direction = FlexDirection.Column;
            primaryList.VerticalOptions = LayoutOptions.Fill;
            primaryList.Margin = new Thickness(0, 8, 0, 0);
            menu.Children.Add(primaryList);

            menu.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = new Color(0, 0, 0, 0.06666667014360428),
                Margin = new Thickness(0)
            });

            var dailyQueuesLabel = new Label { Text = "Daily Queues" };
            dailyQueuesLabel.SetBinding(Label.TextColorProperty, CreateFadedColorBinding("ThemeTextSecondary", 0.65));
            dailyQueuesLabel.Margin = new Thickness(16, 8, 16, 16);
            menu.Children.Add(dailyQueuesLabel);

            var dailyQueueList = new FlexLayout();
            dailyQueueList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("DailyQueueItems"));
            BindableLayout.SetItemTemplate(dailyQueueList, (DataTemplate)Resources["DrawerItemTemplate"]);
            dailyQueueList.Direction = FlexDirection.Column;
            dailyQueueList.VerticalOptions = LayoutOptions.FillAndExpand;
            menu.Children.Add(dailyQueueList);

            menu.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = new Color(0, 0, 0, 0.06666667014360428),
                VerticalOptions = LayoutOptions.EndAndExpand
            });

            var secondaryList = new FlexLayout();
            secondaryList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("SecondaryItems"));
            BindableLayout.SetItemTemplate(secondaryList, (DataTemplate)Resources["DrawerItemTemplate"]);
            secondaryList.Direction = FlexDirection.Column;
            secondaryList.VerticalOptions = LayoutOptions.End;
            menu.Children.Add(secondaryList);

            scrollView.Content = menu;
            root.Children.Add(scrollView);

            var versionLabel = new Label { VerticalOptions = LayoutOptions.End };
            versionLabel.SetBinding(Label.TextProperty, new Binding("AppVersionString"));
            versionLabel.SetBinding(Label.TextColorProperty, CreateFadedColorBinding("ThemeTextPrimary", 0.25));
            versionLabel.Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(20, 8, 8, 8) : new Thickness(8);
            root.Children.Add(versionLabel);

            Content = root;
        }

        /// <summary>
        /// Runs once for every item that a bound list renders; the item's DrawerItem becomes the
        /// frame's BindingContext. Each frame gets its own name scope, so the "DrawerItemLabel"
        /// name never clashes between items.
        /// </summary>
        private object LoadDrawerItemTemplate()
        {
            var frame = new RippleFrame();
            var titleLabel = new Label();
            var nameScope = new NameScope();
            NameScope.SetNameScope(frame, nameScope);
            ((INameScope)nameScope).RegisterName("DrawerItemLabel", titleLabel);
            if (titleLabel.StyleId == null)
            {
                titleLabel.StyleId = "DrawerItemLabel";
            }

            // IsFullWidth true gives square corners with no padding or margin. False gives radius
            // 28, left padding 28 and left margin -28: the margin moves the frame 28 left and the
            // padding moves the content 28 right, so the content stays put while the frame's left
            // edge reaches 28 past the list's left edge, and the right margin of 12 leaves a gap.
            frame.SetBinding(Frame.CornerRadiusProperty, new Binding("IsFullWidth", converter: (IValueConverter)FindResource("DrawerItemCornerRadiusConverter")));
            frame.SetBinding(Xamarin.Forms.Layout.PaddingProperty, new Binding("IsFullWidth", converter: (IValueConverter)FindResource("DrawerItemPaddingConverter")));
            frame.SetBinding(View.MarginProperty, new Binding("IsFullWidth", converter: (IValueConverter)FindResource("DrawerItemMarginConverter")));
            frame.HeightRequest = 48.0;
            frame.BackgroundColor = Color.Transparent;

            // While the item's IsSelected is true, the frame's background becomes ThemeAccent at
            // alpha 0.12.
            var selectedFrameTrigger = new DataTrigger(typeof(RippleFrame))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            // The accent base color is read once here, each time the template builds a frame.
            var accentColor = new ColorExtension();
            accentColor.SetValue(ColorExtension.AlphaProperty, 0.12);
            accentColor.BaseColor = (Color)FindResource("ThemeAccent");
            selectedFrameTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = accentColor.ProvideValue(null)
            });
            frame.Triggers.Add(selectedFrameTrigger);

            var tapGesture = new TapGestureRecognizer();
            // The explicit source is needed because the frame's context is the DrawerItem, not the
            // page. CommandParameter "." passes that DrawerItem, which OnDrawerItemCommand checks
            // for.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DrawerItemCommand", source: Page));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            frame.GestureRecognizers.Add(tapGesture);

            var content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16.0, 0.0, 12.0, 0.0),
                VerticalOptions = LayoutOptions.Center,
                Spacing = 32.0
            };

            var icon = new Image
            {
                VerticalOptions = LayoutOptions.Center
            };
            var iconSource = new FontImageSource
            {
                FontFamily = (OnPlatform<string>)FindResource("MaterialIconFont")
            };
            iconSource.SetBinding(FontImageSource.GlyphProperty, new Binding("Icon"));
            // The icon takes its color from the title label, so the selection trigger that
            // recolors the title recolors the icon too.
            iconSource.SetBinding(FontImageSource.ColorProperty, new Binding("TextColor", source: titleLabel));
            iconSource.Size = 24.0;
            icon.Source = iconSource;
            content.Children.Add(icon);

            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.SetBinding(Label.TextColorProperty, CreateThemeColorBinding("ThemeTextSecondary"));
            titleLabel.FontSize = 16.0;
            titleLabel.VerticalOptions = LayoutOptions.Center;
            var selectedTitleTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedTitleTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = CreateThemeColorBinding("ThemeDependentAccent")
            });
            titleLabel.Triggers.Add(selectedTitleTrigger);
            content.Children.Add(titleLabel);

            var countLabel = new Label();
            // Items without a Page, such as Settings, cannot resolve these paths; FallbackValue
            // then keeps the count hidden.
            countLabel.SetBinding(Label.TextProperty, new Binding("Page.DrawerItemCount"));
            countLabel.SetBinding(Label.TextColorProperty, CreateThemeColorBinding("ThemeTextSecondary"));
            countLabel.FontSize = 12.0;
            countLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Page.HasDrawerItemCount") { FallbackValue = "False" });
            countLabel.VerticalOptions = LayoutOptions.Center;
            countLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            var selectedCountTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedCountTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = CreateThemeColorBinding("ThemeDependentAccent")
            });
            countLabel.Triggers.Add(selectedCountTrigger);
            content.Children.Add(countLabel);

            frame.Content = content;
            return frame;
        }

        /// <summary>
        /// Searches the page's own resources first; application resources are only consulted when
        /// the page does not have the key.
        /// </summary>
        private object FindResource(string key)
        {
            object resource;
            // Page resources win, so the converters added in InitializeComponent are found here
            // before any application-level key with the same name.
            if (Resources.TryGetValue(key, out resource))
            {
                return resource;
            }
            var application = Application.Current;
            if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out resource))
            {
                return resource;
            }
            // Callers cast the result directly, so a missing key stops the template from being
            // built here, not later during binding.
            throw new ArgumentException($"StaticResource not found for key {key}");
        }

        /// <summary>
        /// Turns the ThemeColorExtension markup into a binding so colors can be set in code the
        /// same way XAML would.
        /// </summary>
        private static BindingBase CreateThemeColorBinding(string key)
        {
            var themeColor = new ThemeColorExtension { Key = key };
            return themeColor.ProvideValue(null);
        }

        private static BindingBase CreateFadedColorBinding(string resourceKey, double alpha)
        {
            var color = new ColorExtension();
            color.SetValue(ColorExtension.AlphaProperty, alpha);
            // The faded color follows the resource's Value, so theme changes repaint the label.
            // TryGetValue also searches the theme dictionaries merged from their files, which the
            // indexer does not.
            Application.Current.Resources.TryGetValue(resourceKey, out var themeColor);
            color.SetBinding(ColorExtension.BaseColorProperty, new Binding("Value", source: themeColor));
            return color.ProvideValue(null);
        }

        #region Cleanup

        public void Dispose()
        {
            // The snapshot is required: AllDrawerItems is lazy over the same collections, so
            // enumerating it after the Clear calls would find no pages to dispose.
            var itemsToClear = AllDrawerItems.ToList();
            PrimaryItems.Clear();
            DailyQueueItems.Clear();
            SecondaryItems.Clear();

            foreach (var item in itemsToClear)
            {
                // Only pages that implement IDisposable are disposed; items without a page are
                // skipped by the type check.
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

            // Outside a FlyoutPage the menu neither subscribes nor updates anything.
            if (!(Parent is FlyoutPage flyoutPage))
                return;

            // Paired with the unsubscribe in OnDisappearing. The two updates below run right away
            // because Detail may have changed while the menu was hidden.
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
            // Ignores events from any FlyoutPage other than the current parent.
            if (sender != Parent || !(Parent is FlyoutPage))
                return;     

            if (e.PropertyName == nameof(FlyoutPage.Detail))
            {           
                UpdateNavigationBehavior();
                UpdateDrawerItemSelection();
            }
        }

        /// <summary>
        /// A replaced item collection takes its selection marks from the current detail page.
        /// </summary>
        private void RefreshItems()
        {
            // Selection is recomputed from the current detail page; a new collection's items get
            // no selection of their own.
            UpdateDrawerItemSelection();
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

                // At most items whose Page is that same instance become selected; every other item
                // with a page is cleared, and items without a page keep their old flag.
                item.IsSelected = (item.Page == currentDetailPage);
            }
        }

        private void UpdateNavigationBehavior()
        {
            if (!(Parent is FlyoutPage flyoutPage))
                return;

            // Unhooking first keeps a replaced NavigationPage from still calling
            // OnNavigationPageNavigated.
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
                // The swipe is allowed only at the root: with one page on the stack it is enabled;
                // after pushing an order page the count is 2 and it is disabled.
                flyoutPage.IsGestureEnabled = (detailNavigation.Navigation.NavigationStack.Count == 1);
            }
            else
            {
                // By default, we can use a flyout swipe to open the menu.
                flyoutPage.IsGestureEnabled = true;
                detailNavigationPage = null;
            }
        }

        /// <summary>
        /// Runs after every push and pop on the tracked detail NavigationPage, so swipe permission
        /// and selection follow the new stack depth.
        /// </summary>
        private void OnNavigationPageNavigated(object sender, NavigationEventArgs e)
        {
            // If there's only a single page on the nav stack, then the user is at
            // the "top" of the flyout nav and can open the flyout menu.
            if (!(sender is NavigationPage navigationPage))
                return;

            if (Parent is FlyoutPage flyoutPage)
            {
                flyoutPage.IsGestureEnabled = (navigationPage.Navigation.NavigationStack.Count == 1);

                // Update currently selected flyout item.
                UpdateDrawerItemSelection();
            }
        }

        #region Event Handlers

        private void OnDrawerItemCommand(object parameter)
        {
            // The command callback is synchronous, so the async work runs through
            // AsyncHelper.SafeAsyncVoid.
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                if (!(parameter is DrawerItem selectedItem))
                    return;
                if (!(Parent is FlyoutPage flyoutPage))
                    return;

                // Perform the item's action.
                selectedItem.OnTapped(this);

                // Items without a Page stop after OnTapped; Detail and the saved preference stay
                // unchanged.
                if (selectedItem.Page != null)
                {
                    Log.Activity("Flyout", $"Navigating to new page: {selectedItem.Page.GetType().Name}");

                    // Go to the item's corresponding page and close the flyout menu.
                    // If the user is currently within a NavigationPage, then place the item inside a new
                    // NavigationPage before closing the flyout menu.
                    if (flyoutPage.Detail is NavigationPage)
                    {
                        // Keeping a NavigationPage detail means the Detail change handler hooks
                        // the new stack's Pushed/Popped events again.
                        flyoutPage.Detail = selectedItem.Page.AsNavigationPage();
                    }
                    else
                    {
                        flyoutPage.Detail = selectedItem.Page;
                    }

                    // The last page is saved by its Title, and only when the title is non-empty.
                    flyoutPage.IsPresented = false;
                    if (!string.IsNullOrEmpty(selectedItem.Title))
                    {
                        await Preferences.SetLastDrawerPageAsync(selectedItem.Title);
                    }
                }
            });
        }

        /// <summary>
        /// Signed-in state is cleared before any navigation. The login page is inserted below the
        /// flyout and the flyout is then popped, so the login page shows with the flyout gone from
        /// the stack. Dispose runs last, after the pop, to release the menu's order pages.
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
            Dispose();
        }

        private void OnSettingsTapped(object sender, EventArgs e)
        {
            // Settings and Help share PushPageAsync and differ only in the page type and the log
            // text.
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

        /// <summary>
        /// Closes the menu, if there is one, then pushes a newly injected page on this page's own
        /// Navigation.
        /// </summary>
        private async Task PushPageAsync<TPage>() where TPage : Page
        {
            // Close the flyout menu.
            if (Parent is FlyoutPage flyoutPage)
            {
                flyoutPage.IsPresented = false;
            }
            await Navigation.PushAsync(Dependency.Inject<TPage>());
        }

        private void OnLogOutTapped(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                var confirmLogOut = await DisplayAlert("Confirm Log-out", "Are you sure you wish to log out of the app?",
                    "Log Out", "Cancel");

                // Cancelling leaves the session and navigation untouched.
                if (!confirmLogOut)
                    return;

                Log.Activity("Flyout", "User is logging out of the app");

                // Only ApiCallException is caught, so a failed token call still ends on the login
                // page; any other exception skips NavigateToLogin and ends in SafeAsyncVoid.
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
