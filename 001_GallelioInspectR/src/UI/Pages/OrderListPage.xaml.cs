using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Converters.Multi;
using Gallelio.InspectR.Effects;
using Gallelio.InspectR.Extensions.Xaml;
using Gallelio.InspectR.UI.Controls.Order;
using Gallelio.InspectR.Utility.UI.Controls;
using Gallelio.InspectR.Utility.UI.Pages;
using Gallelio.InspectR.ViewModels;

namespace Gallelio.InspectR.UI.Pages
{
	public partial class OrdersPage : DrawerPage
	{
		/// <summary>
		/// Builds the page in code; converter resources are added before bindings resolve them, and
		/// page resources override application ones by key.
		/// </summary>
		private void InitializeComponent()
		{
			object Resource(string key) => Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
			BindingBase ThemeColor(string key) => ((IMarkupExtension<BindingBase>)new ThemeColorExtension { Key = key }).ProvideValue(null);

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
				FontFamily = (string)Resource("MaterialIconFont"),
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
					FontFamily = (string)Resource("MaterialIconFont"),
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
			AbsoluteLayout.SetLayoutBounds(uploadBar, new Rectangle(0.5, 1, 1, -1));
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
