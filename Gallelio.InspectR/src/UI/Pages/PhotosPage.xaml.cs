using Autofac;
using FFImageLoading.Forms;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Helper;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.UI.Controls.Order;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI;
using Nito.AsyncEx;
using Realms;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
    // The XAML builds Thickness values from x:Static arguments, which only the runtime loader
    // can construct, so this page is not compiled ahead.
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class PhotosPage : ContentPage, IPushedPopped
    {
        public const double PhotoWidth = 120;
        public const double PhotoHeight = 120;
        const double PhotoHeightWithLabel = 152;
        public const double MinPhotoSpacing = 12;
        const double MinColumnWidth = 132;

        bool hasAppeared = false;
        bool hasBeenPopped = false;
        bool needsRefresh = false;
        bool isOnboarding = false;
        SelectablePhoto lastLongPressedPhoto = null;
        bool isSelectingPhotos = false;
        bool isInBatchUpdate = false;
        IDisposable photosSubscription = null;
        int photoSpacing;

        /// <summary>
        /// Order the page shows photos for; defaults to null until bound. TwoWay lets a change made
        /// through the page flow back to the binding source.
        /// </summary>
        public static readonly BindableProperty OrderProperty =
            BindableProperty.Create(
                "Order",
                typeof(Order), // Type of the property
                typeof(PhotosPage), // Type of the page
                null, // This is the default value
                BindingMode.TwoWay
            );

        /// <summary>
        /// Photo list shown on the page. Each assignment, including null, runs
        /// PhotosPropertyChanged, so the displayed list follows this property.
        /// </summary>
        public static readonly BindableProperty PhotosProperty =
            BindableProperty.Create(
                "Photos",
                typeof(IEnumerable<OrderPhoto>), // Type of the property
                typeof(PhotosPage), // Type of the page
                null, // This is the default value
                BindingMode.TwoWay,
                propertyChanged: PhotosPropertyChanged
            );

        public static readonly BindableProperty ShowPhotoLabelNamesProperty =
            BindableProperty.Create(
                "ShowPhotoLabelNames",
                typeof(bool), // Type of the property
                typeof(PhotosPage), // Type of the page
                true, // This is the default value
                BindingMode.TwoWay
            );

        /// <summary>
        /// Optional label limit; null, the default, applies no label restriction.
        /// </summary>
        public static readonly BindableProperty ForLabelProperty =
            BindableProperty.Create(
                "ForLabel",
                typeof(PhotoLabel), // Type of the property
                typeof(PhotosPage), // Type of the page
                null, // This is the default value
                BindingMode.TwoWay
            );

        public PhotosPage()
        {
            BindingContext = this;

            PhotoTappedCommand = new EventCommand(OnPhotoTapped);
            PhotoLongPressedCommand = new EventCommand(OnPhotoLongPressed);
            DeleteSelectedPhotosCommand = new EventCommand(OnDeleteSelectedButtonClicked);

            InitializeComponent();
        }

        #region Dependencies

        private AppPreferencesService AppPreferences => Dependency.For<AppPreferencesService>();
        private OrdersRepository OrdersRepo => Dependency.For<OrdersRepository>();
        private PhotoService PhotoService => Dependency.For<PhotoService>();
        private PhotosRepository PhotosRepo => Dependency.For<PhotosRepository>();
        private IToastService Toasts => Dependency.For<IToastService>();

        #endregion


        #region Commands

        public ICommand PhotoTappedCommand { get; }
        public ICommand PhotoLongPressedCommand { get; }
        public ICommand DeleteSelectedPhotosCommand { get; }

        #endregion


        #region Bindable Properties

        [Bindable(true, BindingDirection.OneWay)]
        public Order? Order
        {
            get { return (Order?)GetValue(OrderProperty); }
            set { SetValue(OrderProperty, value); }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public IEnumerable<OrderPhoto>? Photos
        {
            get { return (IEnumerable<OrderPhoto>?)GetValue(PhotosProperty); }
            set { SetValue(PhotosProperty, value); }
        }

        static void PhotosPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PhotosPage page))
                return;

            // Stop listening for changes on the old collection and start listening for changes on the new one, but mainly to trigger a refresh
            if (oldValue is INotifyCollectionChanged oldCollectionNotifier)
                oldCollectionNotifier.CollectionChanged -= page.OnPhotosCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollectionNotifier)
                newCollectionNotifier.CollectionChanged += page.OnPhotosCollectionChanged;
            page.RefreshPhotos();
        }


        [Bindable(true, BindingDirection.OneWay)]
        public bool ShowPhotoLabelNames
        {
            get { return (bool)GetValue(ShowPhotoLabelNamesProperty); }
            set { SetValue(ShowPhotoLabelNamesProperty, value); }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public PhotoLabel? ForLabel
        {
            get { return (PhotoLabel?)GetValue(ForLabelProperty); }
            set { SetValue(ForLabelProperty, value); }
        }

        #endregion


        public event EventHandler<PhotoTappedEventArgs>? PhotoTapped;


        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A popped page has released its photos and order, so showing it again is rejected
            // outright.
            if (hasBeenPopped)
                throw new InvalidOperationException("Page cannot be re-pushed once it has been popped");

            // Realm notifications are only subscribed when the page shows the order's own photo
            // list; for any other list, changes arrive through INotifyCollectionChanged instead.
            if (Order != null && Photos == Order.Photos)
            {
                photosSubscription = Order.Photos.SubscribeForNotifications(OnOrderPhotosCollectionChanged);
            }

            if (!AppPreferences.ShownPhotoGalleryOnboarding)
                IsOnboarding = true;

            hasAppeared = true;

            if (needsRefresh)
            {
                needsRefresh = false;
                RefreshPhotos();
            }
        }


        protected override void OnDisappearing()
        {
            // Cleared before the base call so any refresh raised while disappearing is deferred
            // rather than run on a hidden page.
            hasAppeared = false;

            base.OnDisappearing();

            photosSubscription?.Dispose();
            photosSubscription = null;
        }


        void IPushedPopped.OnPopped(object sender, NavigationEventArgs args)
        {
            hasBeenPopped = true;

            Photos = null; // Release the list of photos. This should be sufficient to allow this page to be garbage collected.
            Order = null;
            // Unhooks the wrappers so they hold no reference back to this page after it is popped.
            foreach (var photo in selectablePhotos)
                photo.PropertyChanged -= OnPhotoPropertyChanged;
            selectablePhotos = Enumerable.Empty<SelectablePhoto>();
            lastLongPressedPhoto = null;
        }


        protected override bool OnBackButtonPressed()
        {
            if (IsSelectingPhotos)
            {
                DeselectAllPhotos();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        #endregion


        #region PhotoTile Interaction

        void OnSizeChanged(object sender, EventArgs e)
        {
            // First see how many columns we can fit on the screen
            var columns = Math.Floor((Width - MinPhotoSpacing) / MinColumnWidth);

            // Now that we know how many columns, see how much space is available per column for photo and padding
            var columnWidth = (int)((Width - MinPhotoSpacing) / columns);

            // Finally set the photo spacing to the remaining space available per column that's not occupied by a photo
            photoSpacing = (int)(columnWidth - PhotoWidth);

            // The tiles are placed for the new width and spacing
            RefreshPhotos();
        }


        void OnPhotoTapped(object sender, object? parameter)
        {
            // Cast to SelectablePhoto, if possible
            if (!(parameter is SelectablePhoto selectable))
                return;

            // A long press is followed by a tap on the same tile; swallowing that one tap keeps
            // the long-pressed photo selected instead of toggling it off or opening it.
            if (selectable == lastLongPressedPhoto)
            {
                lastLongPressedPhoto = null;
                return;
            }

            if (IsSelectingPhotos)
            {
                // Uploaded photos can still be deselected, only not added.
                if (selectable.Value.HasBeenUploaded && !selectable.Selected)
                {
                    // Don't allow adding uploaded photos to selection.
                    Toasts.ShowToast("Photos which have already been uploaded cannot be selected");
                    return;
                }

                selectable.Selected = !selectable.Selected;

                // Cancel selection if no photos are selected any more
                if (!SelectedPhotos.Any())
                    IsSelectingPhotos = false;
            }
            else
            {
                PhotoTapped?.Invoke(this, new PhotoTappedEventArgs
                {
                    OrderPhoto = selectable,
                });
            }
        }


        void OnPhotoLongPressed(object sender, object? parameter)
        {
            // Long press does nothing while already selecting; plain taps toggle selection in that
            // mode.
            if (IsSelectingPhotos)
                return;

            // Cast to SelectablePhoto, if possible
            if (!(parameter is SelectablePhoto selectable))
                return;

            // Record the last long-pressed photo so we can exempt it from tap-photo-to-edit gesture after the drag-to-select gesture has ended
            lastLongPressedPhoto = selectable;

            if (selectable.Value.HasBeenUploaded)
            {
                // Don't allow uploaded photos to be selected or deleted.
                Toasts.ShowToast("Photos which have already been uploaded cannot be selected");
                return;
            }

            selectable.Selected = true;
            IsSelectingPhotos = true;
        }

        #endregion


        #region Display

        void OnPhotosCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Additions, removals and a reset (the list cleared or changed wholesale) matter; a
            // change with no new or old items otherwise is ignored.
            if (e.Action == NotifyCollectionChangedAction.Reset || e.NewItems?.Count > 0 || e.OldItems?.Count > 0)
                RefreshPhotos();
        }

        void OnOrderPhotosCollectionChanged(IRealmCollection<OrderPhoto> sender, ChangeSet changes, Exception error)
        {
            // Only fires when the collection itself changed, not when a photo's own properties
            // did.
            if (changes.CollectionItselfDidChange())
                RefreshPhotos();
        }


        IEnumerable<SelectablePhoto> selectablePhotos = Enumerable.Empty<SelectablePhoto>();

        void RefreshPhotos()
        {
            // Skipped while a batch is running; the code that set the flag calls RefreshPhotos
            // once after clearing it.
            if (isInBatchUpdate)
                return;

            // A change that arrives while the page is hidden is deferred and replayed in
            // OnAppearing.
            if (!hasAppeared)
            {
                needsRefresh = true;
                return;
            }

            NoPhotosLabel.Opacity = Photos.IsNullOrEmpty() ? 1 : 0;

            // Detaches from the previous wrappers first so replaced tiles no longer notify this
            // page.
            foreach (var photo in selectablePhotos)
                photo.PropertyChanged -= OnPhotoPropertyChanged;

            // Captures the selected ids before the tiles are rebuilt, so selection survives a
            // refresh. Photos deleted from Realm throw on access; they map to -1 and are dropped,
            // so they never come back as selected.
            var selectedPhotoIds = SelectedPhotos.Select(p =>
            {
                try
                {
                    return p.Id;
                }
                catch (global::Realms.Exceptions.RealmInvalidObjectException)
                {
                    return -1; // The object has been deleted
                }
            })
            .Where(id => id >= 0)
            .ToList();

            if (Photos.IsNullOrEmpty())
            {
                selectablePhotos = Enumerable.Empty<SelectablePhoto>();
                PhotosViewWrapper.Content = null;
                NotifyCalculatedPropertiesChanged();
                return;
            }

            var layout = new AbsoluteLayout
            {
                Margin = photoSpacing,
            };

            // Save this enumerable so that we don't start triggering database calls
            selectablePhotos = Photos.OrderBy(p => p.Sequence).Select(p => new SelectablePhoto(p)).ToList();

            // Recomputes the column count from the current spacing rather than MinPhotoSpacing,
            // clamped to at least one so a zero or narrow width never divides the index by zero.
            // Example: width 400, spacing 8 gives floor(392 / 132) = 2 columns.
            var columns = (int)Math.Max(1, Math.Floor((Width - photoSpacing) / MinColumnWidth));
            var height = ShowPhotoLabelNames ? PhotoHeightWithLabel : PhotoHeight;
            foreach (var (index, selectable) in selectablePhotos.Pairs())
            {
                var row = index / columns;
                // The x coordinate in pixels. Example: index 5 in 2 columns gives column 1, so
                // x = 1 * (120 + spacing).
                var x = (index % columns) * (PhotoWidth + photoSpacing);
                var y = row * (height + photoSpacing);

                var tile = new PhotoTile
                {
                    BindingContext = selectable,
                    TappedCommand = PhotoTappedCommand,
                    LongPressedCommand = PhotoLongPressedCommand,

                    ShowPhotoLabelNames = ShowPhotoLabelNames,
                    WidthRequest = PhotoWidth,
                    HeightRequest = height,
                };
                layout.Children.Add(tile, new Point(x, y));

                // Restoring the selection here raises PropertyChanged before the handler below is
                // attached, so it does not trigger per-tile notifications; one notify at the end
                // covers all of them.
                selectable.Selected = selectedPhotoIds.Contains(selectable.Value.Id);
                selectable.PropertyChanged += OnPhotoPropertyChanged; // We can't bind to non-bindable sub-properties, so instead we'll watch SelectablePhoto property changes manually
            }

            PhotosViewWrapper.Content = layout;

            // Refresh tutorial image
            if (Photos.Any())
            {
                var firstPhoto = Photos.First();
                var image = new CachedImage
                {
                    CacheKeyFactory = new OrderPhotoCacheKeyFactory
                    {
                        Mode = OrderPhotoCacheKeyFactory.KeyMode.Thumbnail,
                    },
                    CacheType = FFImageLoading.Cache.CacheType.Memory,
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true,
                    Source = (ImageSource)Converters.ImageSourceConverter.ConvertImageSource(firstPhoto.ThumbImageSource),
                };
                OnboardingSampleImageFrame.Content = image;
            }

            NotifyCalculatedPropertiesChanged();
        }



        void OnPhotoPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (isInBatchUpdate)
                return;

            // Only selection changes affect the calculated counts.
            if (e.PropertyName == nameof(SelectablePhoto.Selected))
                NotifyCalculatedPropertiesChanged();
        }

        void OnDeselectAllButtonClicked(object sender, EventArgs e)
        {
            DeselectAllPhotos();
        }


        void DeselectAllPhotos()
        {
            // Do a batch update and only refresh this page once
            isInBatchUpdate = true;
            foreach (var photo in selectablePhotos)
                photo.Selected = false;
            isInBatchUpdate = false;

            NotifyCalculatedPropertiesChanged();

            IsSelectingPhotos = false;
        }

        void OnSelectAllButtonClicked(object sender, EventArgs e)
        {
            // Do a batch update and only refresh this page once
            isInBatchUpdate = true;
            // Uploaded photos are not added to the selection, as a tap or a long press would not add them
            foreach (var photo in selectablePhotos.Where(p => !p.Value.HasBeenUploaded))
                photo.Selected = true;
            isInBatchUpdate = false;

            NotifyCalculatedPropertiesChanged();

            IsSelectingPhotos = true;
        }


        // Called when the user taps the Delete button to delete all selected photos
        void OnDeleteSelectedButtonClicked(object sender, object e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                // Copied before the dialog awaits, so the count shown and the photos deleted are
                // the same set even if the selection changes meanwhile.
                var selectedPhotos = SelectedPhotos.ToList();

                if (!await DisplayAlert("Delete Photos", $"Are you sure you want to delete {selectedPhotos.Count} photos?", "Delete", "Cancel"))
                    return;

                // Blocks the refresh each deletion would trigger; one refresh runs after the
                // write. If the write throws, the finally block still clears the flag.
                isInBatchUpdate = true;
                try
                {
                    // All deletions happen in a single Realm transaction, so they are committed
                    // together.
                    OrdersRepo.Realm.Write(() =>
                    {
                        foreach (var photo in selectedPhotos)
                        {
                            PhotosRepo.DeletePhoto(photo);
                        }
                    });
                }
                finally
                {
                    isInBatchUpdate = false;
                }
                IsSelectingPhotos = false;

                RefreshPhotos();
            }, false);
        }
        #endregion


        #region Calculated Properties

        public IEnumerable<OrderPhoto> SelectedPhotos => selectablePhotos.Where(p => p.Selected).Select(p => p.Value);

        public int SelectedPhotoCount => selectablePhotos.Count(p => p.Selected);

        public bool AnyPhotosSelected => selectablePhotos.Any(p => p.Selected);

        public string SelectedPhotoCountDisplay
        {
            get
            {
                return SelectedPhotoCount switch
                {
                    0 => $"No photos selected",
                    1 => $"1 photo selected",
                    _ => $"{SelectedPhotoCount} photos selected",
                };
            }
        }


        public bool IsOnboarding
        {
            get { return isOnboarding; }
            private set
            {
                isOnboarding = value;
                OnPropertyChanged(nameof(IsOnboarding));
            }
        }


        public bool IsSelectingPhotos
        {
            get { return isSelectingPhotos; }
            private set
            {
                isSelectingPhotos = value;
                OnPropertyChanged(nameof(IsSelectingPhotos));
            }
        }

        void NotifyCalculatedPropertiesChanged()
        {
            OnPropertyChanged(nameof(SelectedPhotos));
            OnPropertyChanged(nameof(SelectedPhotoCount));
            OnPropertyChanged(nameof(AnyPhotosSelected));
            OnPropertyChanged(nameof(SelectedPhotoCountDisplay));
        }

        #endregion


        #region Onboarding

        void OnCloseOnboardingButtonClicked(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                // Hidden immediately; the preference is saved afterwards so the hint is not shown
                // on later visits.
                IsOnboarding = false;
                await AppPreferences.SetShownPhotoGalleryOnboardingAsync(true);
            }, true);
        }

        #endregion


        #region Camera Action

        void OnTakePhotoAction(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                if (ForLabel == null)
                    Log.Activity("OrderPage", $"About to take additional unlabeled photo");
                else
                    Log.Activity("OrderPage", $"About to take additional photo for \"{ForLabel.Name}\"");

                try
                {
                    // Disabled while the camera is open to block a second capture; the finally
                    // block re-enables it and refreshes even when taking the photo fails.
                    IsEnabled = false;

                    await PhotoService.TakePhotoAsync(Order!, ForLabel, this);
                }
                finally
                {
                    RefreshPhotos();
                    IsEnabled = true;
                }
            }, false);
        }


        void OnAddPhotosFromGalleryAction(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                try
                {
                    IsEnabled = false;
                    // Suppresses a refresh per imported photo; the finally block clears it and
                    // refreshes once.
                    isInBatchUpdate = true;

                    await PhotoService.AddPhotosFromGalleryAsync(Order!, this, ForLabel);
                }
                finally
                {
                    isInBatchUpdate = false;
                    RefreshPhotos();
                    IsEnabled = true;
                }
            }, false);
        }

        #endregion



        private void Debug_OnTitleLabelTapped(object sender, EventArgs e)
        {
        }
    }
}
