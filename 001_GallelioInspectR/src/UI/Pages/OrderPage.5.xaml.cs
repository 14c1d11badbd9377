using System;
using System.Diagnostics.Contracts;
using Gallelio.InspectR.Models.Realm.Services;
using Gallelio.InspectR.Utility.UI;
using Gallelio.InspectR.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Humanizer;
using Gallelio.InspectR.Effects;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using DI = Gallelio.InspectR.DependencyBootstrapper;

namespace Gallelio.InspectR.UI.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage, IDisposable, IPushedPopped {
        public static readonly BindableProperty OrderProperty = BindableProperty.Create(nameof(Order), typeof(Order),
            typeof(OrderPage), default(Order), BindingMode.OneWay, propertyChanged: OrderChanged);

        public static readonly BindableProperty SupplementSelectedCommandProperty = BindableProperty.Create(
            nameof(SupplementSelectedCommand), typeof(Command), typeof(OrderPage));

        public Order Order {
            get => (Order) GetValue(OrderProperty);
            set => SetValue(OrderProperty, value);
        }

        public Command SupplementSelectedCommand {
            get => (Command) GetValue(SupplementSelectedCommandProperty);
            set => SetValue(SupplementSelectedCommandProperty, value);
        }

        public OrderPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every assignment of Order. The server request is made only while the order is
        /// still valid in Realm and the device reports full internet access; offline, the locally
        /// stored order is shown as is.
        /// </summary>
        private static void OrderChanged(BindableObject bindable, object oldvalue, object newvalue) {
            var page = (OrderPage) bindable;

            if (page.Order.IsValid && Connectivity.NetworkAccess == NetworkAccess.Internet) {
                OrderAPI.Instance.GetOrder(page.Order._id);
            }
        }

        private void HandleCollectionViewSizeChanged(object sender, EventArgs e) {
            // This is reapplied on every size change, so any layout assigned elsewhere is replaced
            // by a vertical list.
            CarouselItems.ItemsLayout = LinearItemsLayout.Vertical;
        }

        private void HandleMediaCollectionViewSizeChanged(object sender, EventArgs e) {
            CarouselMedia.ItemsLayout = LinearItemsLayout.Vertical;
        }

        private DataTemplate CreateSupplementIconTemplate() {
            return new DataTemplate(() => {
                // CacheType.None means FFImageLoading keeps no cached copy, so each icon is loaded
                // afresh from its bound source.
                var icon = new SvgCachedImage {
                    CacheType = CacheType.None,
                    BackgroundColor = Color.Black,
                    HeightRequest = 40d,
                    WidthRequest = 40d,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                // Binding "." hands the whole Supplement to each converter, so the icon source and
                // visibility can depend on any of its fields.
                icon.SetBinding(CachedImage.SourceProperty,
                    new Binding(".", converter: FindConverter("SupplementIconSourceConverter")));
                icon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(".", converter: FindConverter("SupplementIconVisibilityConverter")));
                // For a supplement named "Oxygen", the tooltip reads "Oxygen Supplement".
                icon.SetBinding(Tooltip.TooltipTextProperty,
                    new Binding(nameof(Supplement.Name), stringFormat: "{0} Supplement"));

                return icon;
            });
        }

        /// <summary>
        /// Looks in the page's own resources first so a page-level converter overrides an
        /// application-wide one with the same key. If neither has the key, the application indexer
        /// throws, and a resource that is not an IValueConverter fails the cast.
        /// </summary>
        private IValueConverter FindConverter(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return (IValueConverter) value;
            }

            return (IValueConverter) Application.Current.Resources[key];
        }

        public void OnPushed() {
            // The subscription is made only when Model is neither null nor empty, while OnPopped
            // always unsubscribes, so pushing and popping stay paired.
            if (Model.IsNeitherNullNorEmpty) {
                MessagingCenter.Subscribe<Model>(this, "Update", Update);
            }
        }

        public void OnPopped() {
            MessagingCenter.Unsubscribe<Model>(this, "Update");
        }
    }
}
