using System;
using Acr.UserDialogs;
using FFImageLoading.Svg.Forms;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Extensions.Xaml;
using Gallelio.InspectR.Services.Auth;
using Gallelio.InspectR.Services.InspectionOS;
using Gallelio.InspectR.UI.Dialogs;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Flyout : ContentPage, IDisposable
    {
        /// <summary>
        /// Builds the menu in code: the three drawer-item converters and the item template go into
        /// Resources before any list reads "DrawerItemTemplate", since each list indexes Resources
        /// directly. Header is taller on iOS, offset 30 for the status bar.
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
                FontFamily = (string)Application.Current.Resources["MaterialIconFont"],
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

        private static BindingBase CreateThemeColorBinding(string key)
        {
            var themeColor = new ThemeColorExtension { Key = key };
            // ProvideValue gets null, so the extension must not need a service provider.
            return ((IMarkupExtension<BindingBase>)themeColor).ProvideValue(null);
        }

        private static BindingBase CreateFadedColorBinding(string resourceKey, double alpha)
        {
            var color = new ColorExtension();
            color.SetValue(ColorExtension.AlphaProperty, alpha);
            // The faded color follows the resource's Value, so theme changes repaint the label.
            color.SetBinding(ColorExtension.BaseColorProperty, new Binding("Value", source: Application.Current.Resources[resourceKey]));
            return ((IMarkupExtension<BindingBase>)color).ProvideValue(null);
        }
    }
}
