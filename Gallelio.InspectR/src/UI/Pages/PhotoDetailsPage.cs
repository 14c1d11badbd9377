/*
 * Shows one order's photos in a carousel above a searchable list of the order's photo labels, and
 * lets the user relabel or delete the photo in view or open it full size. Setting Order replaces
 * the Realm change subscription on the order's photos, rebuilds the Sequence-sorted Photos list,
 * picks a photo and rebuilds the label list. SelectedPhoto is shared by the carousel, the label
 * highlighting, the search filter and the delete and relabel handlers, and its setter stores the
 * entry in Photos that has the same Id, or null. Label search text is debounced by a timer before
 * RefreshLabels runs, and the whole view tree is built in code with this page as its own binding
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.Extensions.Configuration;
using Realms;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Utility.UI;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Models.Helper;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.IoC;
using FFImageLoading.Forms;
using Gallelio.InspectR.Effects;
using Gallelio.InspectR.Extensions.Xaml;
using Gallelio.InspectR.Utility.UI.Controls;
using INameScope = Xamarin.Forms.Internals.INameScope;
using NameScope = Xamarin.Forms.Internals.NameScope;
using Application = Xamarin.Forms.Application;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoDetailsPage : ContentPage, IPushedPopped
    {
        /// <summary>
        /// Debounce interval in milliseconds. Each change to LabelSearchText restarts the wait, so
        /// typing four letters quickly gives one label refresh, 250 ms after the last letter.
        /// </summary>
        private const int SearchDelayMs = 250;

        /// <summary>
        /// Holds the instance from photos whose Id matches what was assigned, not necessarily the
        /// instance passed to the setter.
        /// </summary>
        private OrderPhoto selectedPhoto;
        /// <summary>
        /// Snapshot of the order's photos sorted by Sequence; the carousel's ItemsSource.
        /// </summary>
        private IList<OrderPhoto> photos;
        /// <summary>
        /// Rows of the label list; a row with no Value always sits at index 0.
        /// </summary>
        private IList<SelectableLabel> labels;

        /// <summary>
        /// Non-null only while a debounce is pending; each new search change disposes and replaces
        /// it.
        /// </summary>
        private Timer labelSearchTimer;
        /// <summary>
        /// Set for the duration of RefreshLabels. A call that arrives meanwhile, for example from a
        /// handler raised by setting Labels or scrolling, only sets shouldRefreshAgain, and that
        /// refresh is replayed once at the end.
        /// </summary>
        private bool refreshingLabels;
        private bool shouldRefreshAgain;

        /// <summary>
        /// Realm notification token for the current order's Photos collection. It is disposed when
        /// Order changes and when the page is popped, so the callback stops reaching this page.
        /// </summary>
        private IDisposable photosSubscription;

        /// <summary>
        /// Assigned at the start of InitializeComponent. The item templates use it as a binding
        /// source so rows can reach the page's commands.
        /// </summary>
        private PhotoDetailsPage Self;
        private CarouselView Carousel;
        private ListView LabelsList;

        /// <summary>
        /// Any change to Order, including to null, runs OnOrderPropertyChanged.
        /// </summary>
        public static readonly BindableProperty OrderProperty = BindableProperty.Create(nameof(Order), typeof(Order), typeof(PhotoDetailsPage), null, propertyChanged: OnOrderPropertyChanged);

        public Order Order
        {
            get => (Order)GetValue(OrderProperty);
            set => SetValue(OrderProperty, value);
        }

        /// <summary>
        /// The old subscription is disposed before anything else, so notifications from the
        /// previous order cannot rebuild Photos from it. With a null new value, RefreshPhotos and
        /// RefreshLabels both return early because Order is null.
        /// </summary>
        private static void OnOrderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PhotoDetailsPage page))
                return;

            page.photosSubscription?.Dispose();
            page.photosSubscription = null;

            // The new order's photos are listed first: the selection is looked up in that list.
            page.RefreshPhotos();

            if (newValue is Order order)
            {
                page.photosSubscription = order.Photos.SubscribeForNotifications(page.OrderPhotosCollectionChanged);
                // Takes the first photo in the order's own collection order, which may not be the
                // lowest Sequence. The setter then swaps it for the entry with the same Id in
                // Photos.
                page.SelectedPhoto = order.Photos.First();
            }

            page.RefreshLabels();
        }

        public static readonly BindableProperty LabelSearchTextProperty =
            BindableProperty.Create(nameof(LabelSearchText), typeof(string), typeof(PhotoDetailsPage),
                propertyChanged: LabelSearchTextPropertyChanged);
        public string LabelSearchText
        {
            get => (string)GetValue(LabelSearchTextProperty);
            set => SetValue(LabelSearchTextProperty, value);
        }
        /// <summary>
        /// Each change disposes any pending timer and starts a new one, so only the last change
        /// inside a 250 ms window reaches RefreshLabels. Clearing the text goes through the same
        /// delay.
        /// </summary>
        private static void LabelSearchTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PhotoDetailsPage page))
                return;

            if (page.labelSearchTimer != null)
            {
                page.labelSearchTimer.Dispose();
            }

            page.labelSearchTimer = new Timer(SearchDelayMs);

            // System.Timers.Timer raises Elapsed on a pool thread, so the field update and the
            // list rebuild are posted to the main thread.
            page.labelSearchTimer.Elapsed += (s, e) => Device.BeginInvokeOnMainThread(() =>
            {
                // A replaced timer was disposed when it was replaced. Nulling the field here marks
                // the debounce as finished.
                page.labelSearchTimer?.Dispose();
                // The handler works on the field, not on the timer that fired. If a newer timer
                // replaced it before this ran, the newer one is disposed here, and the refresh
                // still reads the current LabelSearchText.
                page.labelSearchTimer = null;

                page.RefreshLabels();
            });
            // AutoReset is left at its default, so the timer would fire again each interval;
            // disposing it in the handler stops that.
            page.labelSearchTimer.Start();
        }

        /// <summary>
        /// Commands and Labels are created and BindingContext is set before InitializeComponent, so
        /// the bindings made there find non-null values on this page.
        /// </summary>
        public PhotoDetailsPage()
        {
            Labels = new List<SelectableLabel>();
            ImageTappedCommand = new EventCommand(OnImageTapped);
            DeleteCommand = new EventCommand(OnDeleteTapped);
            LabelItemTappedCommand = new EventCommand(OnLabelItemTapped);

            BindingContext = this;

            InitializeComponent();
        }

        /// <summary>
        /// Both repositories are resolved through Dependency.For on every access rather than cached
        /// in a field.
        /// </summary>
        protected OrdersRepository OrdersRepo => Dependency.For<OrdersRepository>();
        protected PhotosRepository PhotosRepo => Dependency.For<PhotosRepository>();

        public ICommand ImageTappedCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand LabelItemTappedCommand { get; }

        /// <summary>
        /// Clears the selection before swapping lists, so the carousel's CurrentItem never points
        /// at an item missing from its new source. The restore goes back through the SelectedPhoto
        /// setter. Example: with [A, B, C] and B selected, a new list [A, C] restores to null,
        /// because no entry has B's Id.
        /// </summary>
        public IList<OrderPhoto> Photos
        {
            get => photos;
            private set
            {
                var currentPhoto = SelectedPhoto;
                SelectedPhoto = null;
                photos = value;
                OnPropertyChanged();
                SelectedPhoto = currentPhoto;
            }
        }
        public IList<SelectableLabel> Labels
        {
            get => labels;
            set
            {
                labels = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Maps any assigned photo to the entry in Photos with the same Id. The result is null if
        /// value or Photos is null or no entry matches; SingleOrDefault throws if two entries share
        /// an Id.
        /// </summary>
        public OrderPhoto SelectedPhoto
        {
            get => selectedPhoto;
            set
            {
                if (value == null || Photos == null)
                {
                    selectedPhoto = null;
                }
                else
                {
                    selectedPhoto = Photos.SingleOrDefault(p =>
                    {
                        try
                        {
                            // A photo deleted from Realm can still sit in an old Photos list, and
                            // reading its Id then throws. The catch counts such an entry as no
                            // match instead of failing the lookup.
                            return p.Id == value.Id;
                        }
                        catch (global::Realms.Exceptions.RealmException)
                        {
                            return false;
                        }
                    });
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds labels each time the page shows, for example after returning from the photo
        /// viewer.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            RefreshLabels();
        }
        /// <summary>
        /// Runs when the page leaves the navigation stack; after this, Realm changes to the order's
        /// photos no longer rebuild Photos.
        /// </summary>
        public void OnPopped(object sender, NavigationEventArgs args)
        {
            photosSubscription?.Dispose();
            photosSubscription = null;
        }

        /// <summary>
        /// This returns -1 when no photo has a matching Id. The index is in the carousel's order,
        /// Sequence order.
        /// </summary>
        private int GetPositionForPhoto(OrderPhoto photo) => Photos.FindIndex(p => p.Id == photo.Id);
        /// <summary>
        /// The parameter is the photo bound to the tapped carousel item. The viewer title is the
        /// photo's file name, or "Uploaded Photo" when it has no local path.
        /// </summary>
        private void OnImageTapped(object sender, object parameter)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                if (!(parameter is OrderPhoto photo))
                    return;

                var photoViewer = new PhotoViewer
                {
                    ImageSource = (ImageSource)Converters.ImageSourceConverter.ConvertImageSource(photo.ImageSource),
                    Title = photo.FilePath == null ? "Uploaded Photo" : System.IO.Path.GetFileName(photo.FilePath)
                };

                Log.Activity(nameof(PhotoDetailsPage), $"Opening photo viewer for photo {photo.Id} ({photo.Label?.Name ?? "No label"}, order {Order.ConfirmationCode})");

                await Navigation.PushAsync(photoViewer);
            });
        }
        /// <summary>
        /// Asks for confirmation, deletes the selected photo inside a write transaction behind an
        /// activity message, then shows a neighbouring photo or leaves the page when none remain.
        /// </summary>
        private void OnDeleteTapped(object sender, object e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                if (Order == null || SelectedPhoto == null)
                    return;

                bool delete = await DisplayAlert("Delete Photo", "Are you sure you want to delete this photo? It will remain in your device photo gallery.", "Delete", "Cancel");
                if (!delete)
                    return;

                OrderPhoto photoToDelete = SelectedPhoto;
                // The position is taken before the write, while the photo can still be read and
                // still has its place in Photos.
                int photoPosition = GetPositionForPhoto(photoToDelete);

                Log.Activity(nameof(PhotoDetailsPage), $"User is deleting photo {photoToDelete.Id} ({photoToDelete.Label?.Name ?? "No Label"}) from order {Order.ConfirmationCode}");
                await this.WithActivityMessageAsync("Deleting photo...", async () =>
                {
                    //Workaround the CarouselView bug that will crash if we don't do this before invoking a long running task.
                    Carousel.IsVisible = false;

                    Carousel.Position = 0;

                    // The deletion runs inside a Realm write transaction, which the repository
                    // call is wrapped in here.
                    PhotosRepo.Realm.Write(() =>
                    {
                        PhotosRepo.DeletePhoto(photoToDelete);
                    });
                });

                // select next photo:
                if (Order.Photos.Any())
                {
                    // If the deleted photo was last in the carousel, the photo before it is shown.
                    // The photos left are indexed in Sequence order, as the carousel shows them.
                    var photosLeft = Order.Photos.OrderBy(p => p.Sequence).ToList();
                    // The choice reads Order.Photos directly rather than Photos, which is rebuilt
                    // only from the change notification. Example: with 4 photos, deleting position
                    // 3 leaves 3, and Math.Min(3, 2) gives index 2, the previous photo. Deleting
                    // position 1 picks index 1, the photo that followed it.
                    SelectedPhoto = photosLeft[Math.Min(photoPosition, photosLeft.Count - 1)];
                    Carousel.IsVisible = true;
                }
                else
                {
                    // The order has no photos left, so there is nothing to show.
                    await Navigation.PopAsync();
                }
            });
        }

        private void RefreshPhotos()
        {
            if (Order == null)
                return;

            // ToList gives the carousel a plain snapshot in Sequence order, and the Photos setter
            // keeps the current selection when it still exists.
            Photos = Order.Photos.OrderBy(p => p.Sequence).ToList();
        }
        /// <summary>
        /// Builds the order's labels sorted by Sequence, then GroupName, then Name. It filters them
        /// by the search text and puts a row with no Value first, which the template shows as "No
        /// Label"; tapping that row clears the photo's label.
        /// </summary>
        private void RefreshLabels()
        {
            if (refreshingLabels)
            {
                shouldRefreshAgain = true;
                return;
            }

            // Returns before raising refreshingLabels, so the flag is never left set by an early
            // exit.
            if (Order == null)
                return;

            refreshingLabels = true;

            var labels = Order.PhotoLabels
                .OrderBy(l => l.Sequence)
                .ThenBy(l => l.GroupName)
                .ThenBy(l => l.Name)
                .ToList();

            // Whitespace-only search text counts as empty and shows every label.
            if (!LabelSearchText.IsNullOrWhiteSpace())
            {
                labels = labels.Where(ApplySearch).ToList();
            }

            var selectableLabels = labels.Select(label => new SelectableLabel(label)).ToList();
            // The empty row is added after filtering, so it stays available whatever the search
            // text.
            selectableLabels.Insert(0, new SelectableLabel());

            Labels = selectableLabels;

            RefreshSelectedLabel();

            refreshingLabels = false;

            // Each pass clears the flag before recursing, so a single pending request gives
            // exactly one extra rebuild.
            if (shouldRefreshAgain)
            {
                shouldRefreshAgain = false;
                RefreshLabels();
            }
        }

        /// <summary>
        /// Matches the search text as a case-insensitive ordinal substring of Name or GroupName;
        /// "win" keeps a label named "Window". The selected photo's current label always passes, so
        /// its highlighted row stays visible while searching.
        /// </summary>
        private bool ApplySearch(PhotoLabel label)
        {
            if (LabelSearchText.IsNullOrWhiteSpace())
                return true;

            return label.Id == SelectedPhoto?.Label?.Id ||
                label.Name.Contains(LabelSearchText, StringComparison.OrdinalIgnoreCase) ||
                label.GroupName.Contains(LabelSearchText, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Marks each row selected when its Value's Id equals the selected photo's label Id. The
        /// empty row has a null Id, so it is highlighted when the photo has no label or no photo is
        /// selected. The list then scrolls to the last matching row without animation.
        /// </summary>
        private void RefreshSelectedLabel()
        {
            SelectableLabel selectedLabel = null;
            Labels.ForEach((label, index) =>
            {
                label.Selected = label.Value?.Id == SelectedPhoto?.Label?.Id;
                if (label.Selected)
                    selectedLabel = label;
            });

            if (selectedLabel != null)
            {
                LabelsList.ScrollTo(selectedLabel, ScrollToPosition.MakeVisible, false);
            }
        }
        /// <summary>
        /// Runs on Realm notifications for the subscribed order's Photos collection; the error
        /// argument is not read.
        /// </summary>
        private void OrderPhotosCollectionChanged(global::Realms.IRealmCollection<OrderPhoto> realmCollection, global::Realms.ChangeSet changes, Exception error)
        {
            // Insertions, deletions and moves trigger a refresh here. A change to a photo's own
            // properties is not acted on; the carousel's bindings follow it.
            if (changes.CollectionItselfDidChange())
            {
                RefreshPhotos();
            }
        }

        /// <summary>
        /// Runs when the user swipes the carousel. The current item is matched back to the live
        /// object in Order.Photos by Id; a deleted object that is still shown throws on Id access
        /// and is treated as no match. Labels are rebuilt even without a match, so the search
        /// exemption and highlighting follow the photo now in view.
        /// </summary>
        private void OnCarouselCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (!(e.CurrentItem is OrderPhoto currentPhoto))
                return;

            var photo = Order.Photos.SingleOrDefault(photo =>
            {
                try
                {
                    return photo.Id == currentPhoto.Id;
                }
                catch (global::Realms.Exceptions.RealmInvalidObjectException)
                {
                    return false;
                }
            });

            if (photo != null)
            {
                SelectedPhoto = photo;
            }

            RefreshLabels();
        }
        private void OnClearSearchButtonClicked(object sender, EventArgs e)
        {
            LabelSearchText = "";
        }
        /// <summary>
        /// The parameter is the whole SelectableLabel row; for the leading empty row, Value is null
        /// and the photo's label is removed.
        /// </summary>
        private void OnLabelItemTapped(object sender, object parameter)
        {
            if (!(parameter is SelectableLabel label))
                return;

            ChangeCurrentPhotoLabel(label.Value);
        }
        /// <summary>
        /// Writes the label change in a Realm transaction. Only the row highlighting is refreshed,
        /// not the label list itself.
        /// </summary>
        private void ChangeCurrentPhotoLabel(PhotoLabel label)
        {
            if (SelectedPhoto == null)
                return;

            Log.Activity(nameof(PhotoDetailsPage), $"Changing label for photo {SelectedPhoto.Id} (order {Order.ConfirmationCode}) to {label?.Name ?? "None"}");

            PhotosRepo.Realm.Write(() => PhotosRepo.ChangePhotoLabel(SelectedPhoto, label));

            RefreshSelectedLabel();
        }

        /// <summary>
        /// Builds the view tree in code and sets Self first because the item templates bind to it.
        /// Row 0 of a 2:3 grid holds the carousel, two-way through SelectedPhoto. Row 1 holds
        /// either the uploaded notice or the label panel, and the delete button shares the panel's
        /// inverted HasBeenUploaded binding. Uploaded photos can therefore be neither relabelled
        /// nor deleted here. FallbackValue false hides both row-1 views while no photo is selected.
        /// </summary>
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
                FontFamily = (OnPlatform<string>)GetResource("MaterialIconFont"),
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

            Carousel = new CarouselView { StyleId = nameof(Carousel) };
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
                StyleId = nameof(LabelsList),
                RowHeight = 48
            };
            LabelsList.SetBinding(ListView.ItemsSourceProperty, "Labels");
            LabelsList.ItemTemplate = (DataTemplate)GetResource("LabelItemDataTemplate");
            labelPanel.Children.Add(LabelsList);

            grid.Children.Add(labelPanel);

            Content = grid;
        }

        /// <summary>
        /// Looks in the page's own resources first, then the application's (with the theme
        /// dictionaries merged from their files); a key in neither throws, so the label item
        /// template must be added to Resources before the list asks for it.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources.TryGetValue(key, out var value) || Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
        }

        /// <summary>
        /// Wraps a theme key in the binding that ThemeColorExtension produces, calling ProvideValue
        /// with no service provider; callers apply it with SetBinding.
        /// </summary>
        private static BindingBase ThemeColor(string key)
        {
            return new ThemeColorExtension { Key = key }.ProvideValue(null);
        }

        /// <summary>
        /// Called for each list cell the ListView creates. With RecycleElement caching a cell is
        /// reused across items, so everything item-specific goes through bindings on Value and
        /// Selected.
        /// </summary>
        private object LoadLabelItemTemplate()
        {
            var cell = new ViewCell();
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);

            var frame = new RippleFrame
            {
                Padding = new Thickness(0),
                CornerRadius = 0f,
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                HeightRequest = 48
            };

            // While the row's Selected is true, the background turns to the accent color and the
            // name and group text switch to white tones.
            var frameSelectedTrigger = new DataTrigger(typeof(RippleFrame))
            {
                Binding = new Binding("Selected"),
                Value = "True"
            };
            // Looks up the accent resource once, when the template is built.
            var accentSetter = new Setter { Property = VisualElement.BackgroundColorProperty };
            // The resource is looked up once when the template is loaded, not per item.
            accentSetter.Value = GetResource("ThemeAccent");
            frameSelectedTrigger.Setters.Add(accentSetter);
            frame.Triggers.Add(frameSelectedTrigger);

            var tapGesture = new TapGestureRecognizer();
            // The source is the page, which is how a row inside the list reaches the page's
            // LabelItemTappedCommand instead of the item's own binding context.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("LabelItemTappedCommand", source: Self));
            // The dot path passes the whole SelectableLabel to LabelItemTappedCommand.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            frame.GestureRecognizers.Add(tapGesture);

            var layout = new StackLayout
            {
                Padding = new Thickness(8, 4, 8, 4),
                Spacing = 0
            };

            var nameLabel = new Label();
            // The fallback shows when Value is null, that is, on the leading empty row.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Value.Name") { FallbackValue = "No Label" });
            nameLabel.SetBinding(Label.TextColorProperty, ThemeColor("ThemeTextPrimary"));
            nameLabel.FontSize = 16;
            nameLabel.FontAttributes = FontAttributes.Bold;
            var nameSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Selected"),
                Value = "True"
            };
            nameSelectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            nameLabel.Triggers.Add(nameSelectedTrigger);
            layout.Children.Add(nameLabel);

            var groupLabel = new Label();
            // Same fallback case as the name: the empty row reads as the way to clear the photo's
            // label.
            groupLabel.SetBinding(Label.TextProperty, new Binding("Value.GroupName") { FallbackValue = "Remove photo label" });
            var secondaryColor = new ColorExtension();
            secondaryColor.SetValue(ColorExtension.AlphaProperty, 0.5);
            // The ThemeTextSecondary resource object is the binding source and its Value is the
            // base color; the extension gives that color at alpha 0.5.
            secondaryColor.SetBinding(ColorExtension.BaseColorProperty, new Binding("Value", source: GetResource("ThemeTextSecondary")));
            var groupColor = secondaryColor.ProvideValue(null);
            groupLabel.SetBinding(Label.TextColorProperty, groupColor);
            groupLabel.FontSize = 12;
            var groupSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Selected"),
                Value = "True"
            };
            groupSelectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#88ffffff") });
            groupLabel.Triggers.Add(groupSelectedTrigger);
            layout.Children.Add(groupLabel);

            frame.Content = layout;
            cell.View = frame;
            return cell;
        }

        /// <summary>
        /// Builds one carousel page for each photo: a cached image that fills the page, an uploaded
        /// badge at the top left, and a spinner in the centre.
        /// </summary>
        private object LoadPhotoItemTemplate()
        {
            var layout = new AbsoluteLayout();
            var nameScope = new NameScope();
            NameScope.SetNameScope(layout, nameScope);

            var photoImageView = new CachedImage();
            ((INameScope)nameScope).RegisterName("PhotoImageView", photoImageView);
            if (photoImageView.StyleId == null)
                photoImageView.StyleId = "PhotoImageView";
            AbsoluteLayout.SetLayoutBounds(photoImageView, new Rectangle(0.0, 0.0, 1.0, 1.0));
            // With All flags, the bounds (0, 0, 1, 1) are proportional, so the image fills the
            // whole layout.
            AbsoluteLayout.SetLayoutFlags(photoImageView, AbsoluteLayoutFlags.All);
            photoImageView.CacheKeyFactory = (ICacheKeyFactory)GetResource("OrderPhotoCacheKeyFactory");
            var cacheTypeConverter = (IValueConverter)GetResource("PhotoCacheTypeConverter");
            // The cache type follows the photo's HasBeenUploaded flag through the converter,
            // together with the shared cache key factory set above.
            photoImageView.SetBinding(CachedImage.CacheTypeProperty, new Binding("HasBeenUploaded", converter: cacheTypeConverter));
            var imageSourceConverter = (IValueConverter)GetResource("ImageSourceConverter");
            photoImageView.SetBinding(CachedImage.SourceProperty, new Binding("ImageSource", converter: imageSourceConverter));
            photoImageView.Aspect = Aspect.AspectFit;

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The command lives on the page rather than on the photo, so the source is the
            // page, while the parameter below stays the photo binding context.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ImageTappedCommand", source: Self));
            // The parameter is the photo bound to this carousel item, which OnImageTapped expects.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            photoImageView.GestureRecognizers.Add(tapGestureRecognizer);
            layout.Children.Add(photoImageView);

            var uploadedFrame = new Frame
            {
                Padding = new Thickness(2),
                CornerRadius = 16f,
                HasShadow = false
            };
            // Auto width and height let the badge size itself to its content, and with no
            // flags the 12 offsets are absolute device-independent units from the top-left
            // corner.
            AbsoluteLayout.SetLayoutBounds(uploadedFrame, new Rectangle(12.0, 12.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(uploadedFrame, AbsoluteLayoutFlags.None);
            uploadedFrame.SetBinding(VisualElement.BackgroundColorProperty, ThemeColor("ThemeBackgroundPrimary"));
            // The badge shows only on photos already uploaded.
            uploadedFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBeenUploaded"));

            var uploadedIcon = new Image();
            var uploadedIconSource = new FontImageSource();
            uploadedIconSource.FontFamily = (OnPlatform<string>)GetResource("MaterialIconFont");
            uploadedIconSource.Glyph = "\udb80\udd60";
            uploadedIconSource.Color = (Color)GetResource("ThemeAccent");
            uploadedIconSource.Size = 30;
            uploadedIcon.Source = uploadedIconSource;
            uploadedFrame.Content = uploadedIcon;
            layout.Children.Add(uploadedFrame);

            var loadingIndicator = new ActivityIndicator();
            AbsoluteLayout.SetLayoutBounds(loadingIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(loadingIndicator, AbsoluteLayoutFlags.PositionProportional);
            loadingIndicator.Color = (Color)GetResource("ThemeAccent");
            // The spinner's source is this item's own image, so it runs only while that image is
            // loading.
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading", source: photoImageView));
            layout.Children.Add(loadingIndicator);
            return layout;
        }
    }
}
