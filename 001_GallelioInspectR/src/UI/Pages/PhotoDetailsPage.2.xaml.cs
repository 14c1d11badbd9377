using Autofac;
using Gallelio.InspectR.Effects;
using Gallelio.InspectR.Extensions.Xaml;
using Gallelio.InspectR.Models.Helper;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Utility.UI;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace Gallelio.InspectR.UI.Pages
{
    public partial class PhotoDetailsPage : ContentPage, IPushedPopped{
        private PhotoDetailsPage Self;
        private CarouselView Carousel;
        private ListView LabelsList;

        public PhotoDetailsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty; the page needs nothing when pushed or popped.
        /// </summary>
        public void Pushed() {}

        public void Popped() {}

        private void InitializeComponent()
        {
            Self = this;
            Visual = VisualMarker.Material;
            Title = "Photo Details";
            Padding = new Thickness(0);

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title", source: Self));
            titleLabel.SetBinding(Label.TextColorProperty, ThemeColor("ThemeNavigationBarTextPrimary"));
            titleView.Children.Add(titleLabel);

            var deleteButton = new IconButton
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            deleteButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("SelectedPhoto.HasBeenUploaded", converter: (IValueConverter)GetResource("InvertConverter")) { FallbackValue = false });
            deleteButton.Margin = new Thickness(0, 0, 20, 0);
            deleteButton.SetValue(Tooltip.TooltipTextProperty, "Delete Photo");
            deleteButton.Clicked += OnDeleteTapped;

            var deleteIcon = new FontImageSource
            {
                FontFamily = (string)GetResource("MaterialIconFont"),
                Glyph = "\uDB80\uDDB4"
            };
            deleteIcon.SetBinding(FontImageSource.ColorProperty, ThemeColor("ThemeNavigationBarTextPrimary"));
            deleteIcon.Size = 24;
            deleteButton.ImageSource = deleteIcon;
            titleView.Children.Add(deleteButton);

            NavigationPage.SetTitleView(this, titleView);

            Resources.Add("LabelItemDataTemplate", new DataTemplate(LoadLabelItemTemplate));

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });

            Carousel = new CarouselView();
            Grid.SetRow(Carousel, 0);
            Carousel.SetBinding(ItemsView.ItemsSourceProperty, "Photos");
            Carousel.SetBinding(CarouselView.CurrentItemProperty, "SelectedPhoto");
            Carousel.IsScrollAnimated = false;
            Carousel.BackgroundColor = Color.Black;
            Carousel.Loop = false;
            Carousel.CurrentItemChanged += OnCarouselCurrentItemChanged;
            Carousel.ItemTemplate = new DataTemplate(LoadPhotoItemTemplate);
            grid.Children.Add(Carousel);

            var uploadedNotice = new AbsoluteLayout();
            Grid.SetRow(uploadedNotice, 1);
            uploadedNotice.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("SelectedPhoto.HasBeenUploaded") { FallbackValue = false });
            uploadedNotice.Padding = new Thickness(12);

            var uploadedLabel = new Label
            {
                Text = "Photos which have already been uploaded may not be relabeled",
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center
            };
            AbsoluteLayout.SetLayoutBounds(uploadedLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(uploadedLabel, AbsoluteLayoutFlags.PositionProportional);
            uploadedNotice.Children.Add(uploadedLabel);
            grid.Children.Add(uploadedNotice);

            var labelPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0
            };
            Grid.SetRow(labelPanel, 1);
            labelPanel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("SelectedPhoto.HasBeenUploaded", converter: (IValueConverter)GetResource("InvertConverter")) { FallbackValue = false });

            var searchLayout = new AbsoluteLayout { Padding = new Thickness(0) };

            var searchEntry = new CustomBorderEntry
            {
                Margin = new Thickness(8, 0, 8, 0)
            };
            AbsoluteLayout.SetLayoutBounds(searchEntry, new Rectangle(0, 0.5, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(searchEntry, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            searchEntry.SetBinding(Entry.TextProperty, "LabelSearchText");
            searchEntry.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry));
            searchEntry.Placeholder = "Search labels...";
            searchEntry.SetBinding(Entry.PlaceholderColorProperty, ThemeColor("ThemeTextSecondary"));
            searchEntry.SetBinding(Entry.TextColorProperty, ThemeColor("ThemeTextPrimary"));
            searchEntry.Visual = VisualMarker.Default;
            searchEntry.BackgroundColor = Color.Transparent;
            searchEntry.SetValue(CustomBorderEntry.BorderColorProperty, Color.Transparent);
            searchEntry.VerticalTextAlignment = TextAlignment.Center;
            searchLayout.Children.Add(searchEntry);

            var clearSearchButton = new IconButton
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(clearSearchButton, new Rectangle(1, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(clearSearchButton, AbsoluteLayoutFlags.PositionProportional);
            clearSearchButton.SetValue(IconButton.IconProperty, "\uDB80\uDD56");
            clearSearchButton.SetBinding(Button.TextColorProperty, ThemeColor("ThemeTextSecondary"));
            clearSearchButton.SetValue(MaterialButton.RippleColorProperty, new Color(0, 0, 0, 0.2));
            clearSearchButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("LabelSearchText", converter: (IValueConverter)GetResource("StringVisibilityConverter")));
            clearSearchButton.Clicked += OnClearSearchButtonClicked;
            searchLayout.Children.Add(clearSearchButton);

            var searchUnderline = new Frame
            {
                CornerRadius = 0,
                HasShadow = false,
                BackgroundColor = (Color)GetResource("ThemeAccent")
            };
            AbsoluteLayout.SetLayoutBounds(searchUnderline, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(searchUnderline, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            searchLayout.Children.Add(searchUnderline);

            labelPanel.Children.Add(searchLayout);

            LabelsList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 48
            };
            LabelsList.SetBinding(ListView.ItemsSourceProperty, "Labels");
            LabelsList.ItemTemplate = (DataTemplate)GetResource("LabelItemDataTemplate");
            labelPanel.Children.Add(LabelsList);

            grid.Children.Add(labelPanel);

            Content = grid;
        }

        /// <summary>
        /// Looks in the page's own resources first, then the application's; a key in neither makes
        /// the indexer throw, so the label item template must be added to Resources before the list
        /// asks for it.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Calls the markup extension with a null service provider, outside XAML.
        /// </summary>
        private static BindingBase ThemeColor(string key)
        {
            IMarkupExtension<BindingBase> extension = new ThemeColorExtension { Key = key };
            return extension.ProvideValue(null);
        }
    }
}
