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
using Gallelio.InspectR.Services.API;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoDetailsPage : ContentPage, IPushedPopped
    {
        private const int SearchDelayMs = 250;

        private OrderPhoto selectedPhoto;
        private IList<OrderPhoto> photos;
        private IList<SelectableLabel> labels;

        private Timer labelSearchTimer;
        private bool refreshingLabels;
        private bool shouldRefreshAgain;

        private IDisposable photosSubscription;

        public static readonly BindableProperty OrderProperty = BindableProperty.Create(nameof(Order), typeof(Order), typeof(PhotoDetailsPage), null, propertyChanged: OnOrderPropertyChanged);

        public Order Order
        {
            get => (Order)GetValue(OrderProperty);
            set => SetValue(OrderProperty, value);
        }

        private static void OnOrderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PhotoDetailsPage page))
                return;

            // The subscription belongs to the previous order. It has to be released before a new
            // one is made, or change notifications from the old order would keep refreshing this
            // page.
            page.photosSubscription?.Dispose();
            page.photosSubscription = null;

            if (newValue is Order order)
            {
                page.photosSubscription = order.Photos.SubscribeForNotifications(page.OrderPhotosCollectionChanged);
                // First() throws if the order has no photos. An order set here is expected to have
                // at least one.
                page.SelectedPhoto = order.Photos.First();
            }

            page.RefreshPhotos();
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
        private static void LabelSearchTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PhotoDetailsPage page))
                return;

            // Every keystroke replaces the timer, so the labels refresh only 250 ms after typing
            // stops. The Elapsed handler runs on a thread-pool thread, so it marshals to the UI
            // thread before touching the page.
            if (page.labelSearchTimer != null)
            {
                page.labelSearchTimer.Stop();
            }

            page.labelSearchTimer = new Timer(SearchDelayMs);

            page.labelSearchTimer.Elapsed += (s, e) => Device.BeginInvokeOnMainThread(() =>
            {
                // The replaced timer was stopped but not disposed. Nulling the field here marks
                // the debounce as finished.
                page.labelSearchTimer?.Stop();
                page.labelSearchTimer = null;

                page.RefreshLabels();
            });
            page.labelSearchTimer.Start();
        }

        public PhotoDetailsPage()
        {
            Labels = new List<SelectableLabel>();
            ImageTappedCommand = new EventCommand(OnImageTapped);
            DeleteCommand = new EventCommand(OnDeleteTapped);
            LabelItemTappedCommand = new EventCommand(OnLabelItemTapped);

            // The page binds to itself. BindingContext is set before InitializeComponent so the
            // XAML bindings resolve against these properties.
            BindingContext = this;

            InitializeComponent();
        }

        protected OrdersRepository OrdersRepo => Dependency.For<OrdersRepository>();
        protected PhotosRepository PhotosRepo => Dependency.For<PhotosRepository>();

        public ICommand ImageTappedCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand LabelItemTappedCommand { get; }

        public IList<OrderPhoto> Photos
        {
            get => photos;
            private set
            {
                // Clearing the selection before swapping the list keeps the carousel from holding
                // an item that is missing from the new list. The previous photo is then looked up
                // again in the new list by Id.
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
                    // The selection always refers to the instance inside Photos, matched by Id, so
                    // the carousel finds it by reference. A photo whose Realm object throws on
                    // access while matching is treated as no match, and the selection becomes
                    // null.
                    selectedPhoto = Photos.SingleOrDefault(p =>
                    {
                        try
                        {
                            return p.Id == value.Id;
                        }
                        catch (Realms.Exceptions.RealmException)
                        {
                            return false;
                        }
                    });
                }
                OnPropertyChanged();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            RefreshLabels();
        }
        /// <summary>
        /// Popping releases the Realm subscription so the page stops receiving notifications once
        /// it is off the stack.
        /// </summary>
        public void OnPopped(object sender, NavigationEventArgs args)
        {
            photosSubscription?.Dispose();
            photosSubscription = null;
        }

        /// <summary>
        /// This returns -1 when no photo has a matching Id. The index is in Realm collection order,
        /// not Sequence order.
        /// </summary>
        private int GetPositionForPhoto(OrderPhoto photo) => Order.Photos.FindIndex(p => p.Id == photo.Id);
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
                // The position is captured before deletion. Once the photo is gone, the same index
                // points at the photo that followed it.
                int photoPosition = GetPositionForPhoto(photoToDelete);

                Log.Activity(nameof(PhotoDetailsPage), $"User is deleting photo {photoToDelete.Id} ({photoToDelete.Label?.Name ?? "No Label"}) from order {Order.ConfirmationCode}");
                await this.WithActivityMessageAsync("Deleting photo...", async () =>
                {
                });

                // select next photo:
                if (Order.Photos.Any())
                {
                    // If the deleted photo was last in Order.Photos, this index equals the new
                    // count and will not be in range. Order.Photos is indexed in Realm order here,
                    // while the carousel uses Sequence order.
                    SelectedPhoto = Order.Photos[photoPosition];
                    Carousel.IsVisible = true;
                }
                else
                {
                    // With no photos left there is nothing to show, so the page closes.
                    await Navigation.PopAsync();
                }
            });
        }

        private void RefreshPhotos()
        {
            if (Order == null)
                return;

            Photos = Order.Photos.OrderBy(p => p.Sequence).ToList();
        }
        private void RefreshLabels()
        {
            // This is a re-entrancy guard. A refresh requested while one is running is deferred
            // and runs once when the current one finishes, so several requests collapse into a
            // single extra pass.
            if (refreshingLabels)
            {
                shouldRefreshAgain = true;
                return;
            }

            if (Order == null)
                return;

            refreshingLabels = true;

            var labels = Order.PhotoLabels
                .OrderBy(l => l.Sequence)
                .ThenBy(l => l.GroupName)
                .ThenBy(l => l.Name)
                .ToList();

            // Filtering happens after sorting, so search results keep the Sequence, GroupName,
            // Name order.
            if (!LabelSearchText.IsNullOrWhiteSpace())
            {
                labels = labels.Where(ApplySearch).ToList();
            }

            var selectableLabels = labels.Select(label => new SelectableLabel(label)).ToList();
            // Index 0 is an item with no value. It lets the user clear the photo's label.
            selectableLabels.Insert(0, new SelectableLabel());

            Labels = selectableLabels;

            RefreshSelectedLabel();

            refreshingLabels = false;

            if (shouldRefreshAgain)
            {
                shouldRefreshAgain = false;
                RefreshLabels();
            }
        }

        private bool ApplySearch(PhotoLabel label)
        {
            if (LabelSearchText.IsNullOrWhiteSpace())
                return true;

            // The current photo's own label always passes the filter, so its selection stays
            // visible while searching.
            return label.Id == SelectedPhoto?.Label?.Id ||
                label.Name.Contains(LabelSearchText, StringComparison.OrdinalIgnoreCase) ||
                label.GroupName.Contains(LabelSearchText, StringComparison.OrdinalIgnoreCase);
        }
        private void RefreshSelectedLabel()
        {
            SelectableLabel selectedLabel = null;
            Labels.ForEach((label, index) =>
            {
                label.IsSelected = label.IsValueLabel(SelectedPhoto?.Label);
                if (label.IsSelected)
                    selectedLabel = label;
            });

            if (selectedLabel != null)
            {
                LabelsList.ScrollTo(selectedLabel, ScrollToPosition.MakeVisible, false);
            }
        }
        private void OrderPhotosCollectionChanged(global::Realms.IRealmCollection<OrderPhoto> realmCollection, global::Realms.ChangeSet changes, Exception error)
        {
            // Only whole-collection changes trigger a refresh here. Item insertions, deletions and
            // modifications reported in the change set are not acted on.
            if (changes.CollectionItselfDidChange())
            {
                RefreshPhotos();
            }
        }

        private void OnCarouselCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (!(e.CurrentItem is OrderPhoto currentPhoto))
                return;

            // The carousel item may be a stale copy, so it is resolved to the live Realm object by
            // Id. Objects that were deleted throw on Id access and are skipped.
            var photo = Order.Photos.SingleOrDefault(photo =>
            {
                try
                {
                    return photo.Id == currentPhoto.Id;
                }
                catch (Realms.Exceptions.RealmInvalidObjectException)
                {
                    return false;
                }
            });

            if (photo != null)
            {
                SelectedPhoto = photo;
            }

            // The labels are refreshed even when no photo matched, because the search filter
            // depends on the selected photo's label.
            RefreshLabels();
        }
        private void OnClearSearchButtonClicked(object sender, EventArgs e)
        {
            LabelSearchText = "";
        }
        private void OnLabelItemTapped(object sender, object parameter)
        {
            if (!(parameter is SelectableLabel label))
                return;

            ChangeCurrentPhotoLabel(label.Value);
        }
        private void ChangeCurrentPhotoLabel(PhotoLabel label)
        {
            if (SelectedPhoto == null)
                return;

            Log.Activity(nameof(PhotoDetailsPage), $"Changing label for photo {SelectedPhoto.Id} (order {Order.ConfirmationCode}) to {label?.Name ?? "None"}");

            // The label change must run inside a Realm write transaction. Afterwards only the
            // selection marks are updated, not the label list.
            PhotosRepo.Realm.Write(() => PhotosRepo.ChangePhotoLabel(SelectedPhoto, label));

            RefreshSelectedLabel();
        }
    }
}
