/*
 * Shows a photo label's main thumbnail and photo count, and passes on three button taps as events.
 * Setting Label, or calling OnAppearing or OnDisappearing, runs OnLabelChanged. That method drops
 * the old subscriptions and, only while the view has appeared, watches the label's Realm photo
 * collection, the label itself and then its main photo. Each callback raises PropertyChanged for
 * PhotoCount or ImageSource, with the control as its own binding context. The host must call
 * OnAppearing and OnDisappearing so watching starts and stops with the page.
 */
using System;
using System.Linq;
using Gallelio.InspectR.Models.Realm;
using FFImageLoading.Forms;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Controls.Order
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoButton : ContentView
    {
        /// <summary>
        /// Assigning a new label sends the control through LabelPropertyChanged into
        /// OnLabelChanged.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(PhotoLabel), typeof(PhotoButton),
                                    propertyChanged: LabelPropertyChanged);

        /// <summary>
        /// Stays false until OnAppearing, so a label set earlier is read for display but not
        /// watched.
        /// </summary>
        private bool hasAppeared = false;
        /// <summary>
        /// Holds the Realm notification token, attachedLabel and attachedPhoto, so OnLabelChanged
        /// can undo each handler on the object it was added to.
        /// </summary>
        private IDisposable photosSubscription;
        private PhotoLabel attachedLabel;
        private OrderPhoto attachedPhoto;

        public PhotoLabel Label
        {
            get { return (PhotoLabel)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        private static void LabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as PhotoButton;

            if (control == null) { 
                return;
            }

            control.OnLabelChanged();
        }

        public event EventHandler Clicked;
        public event EventHandler AddAdditionalPhotoClicked;
        public event EventHandler AddUnavailablePhotoClicked;

        public PhotoButton()
        {
            // Setting this before InitializeComponent lets the XAML bindings resolve against
            // PhotoCount and ImageSource on the control itself.
            BindingContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Gives 0 when no label is set, so bindings never see null.
        /// </summary>
        public int PhotoCount => Label?.Photos.Count() ?? 0;

        public string ImageSource => Label?.MainPhoto?.ThumbImageSource;

        public void OnAppearing()
        {
            hasAppeared = true;
            OnLabelChanged();
        }

        public void OnDisappearing()
        {
            hasAppeared = false;
            OnLabelChanged();
        }

        private void OnLabelChanged()
        {
            // Teardown always runs first, so repeated calls never stack handlers or leave a second
            // subscription live; after OnDisappearing only this part and the notifications below
            // take effect.
            photosSubscription?.Dispose();
            photosSubscription = null;

            if (attachedLabel != null)
            {
                attachedLabel.PropertyChanged -= OnLabelPropertyChanged;
                attachedLabel = null;
            }

            if (hasAppeared && Label != null)
            {
                photosSubscription = Label.Photos.SubscribeForNotifications(OnLabelPhotosChanged);
                attachedLabel = Label;
                attachedLabel.PropertyChanged += OnLabelPropertyChanged;
            }

            // Raised even with no label attached, so bound views refresh to 0 and a null image.
            OnPropertyChanged(nameof(PhotoCount));
            OnLabelMainPhotoChanged();
        }

        private void OnLabelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PhotoLabel.MainPhoto))
            {
                OnLabelMainPhotoChanged();
            }
        }

        private void OnLabelMainPhotoChanged()
        {
            OnPropertyChanged(nameof(ImageSource));

            // Moves the photo handler to the current main photo; with no attached label, none is
            // added.
            if (attachedPhoto != null)
            {
                attachedPhoto.PropertyChanged -= OnLabelMainPhotoPropertyChanged;
                attachedPhoto = null;
            }

            if (attachedLabel?.MainPhoto != null)
            {
                attachedPhoto = attachedLabel.MainPhoto;
                attachedPhoto.PropertyChanged += OnLabelMainPhotoPropertyChanged;
            }
        }

        private void OnLabelMainPhotoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OrderPhoto.ThumbImageSource))
            {
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        private void OnLabelPhotosChanged(IRealmCollection<OrderPhoto> sender, ChangeSet changes, Exception error)
        {
            // The change set and error are not read; any collection change refreshes both values.
            OnPropertyChanged(nameof(PhotoCount));
            OnPropertyChanged(nameof(ImageSource));
        }

        private void OnButtonClicked(object sender, EventArgs e)
        {
            Clicked?.Invoke(this, e);
        }

        private void OnAddAdditionalPhotoButtonClicked(object sender, EventArgs e)
        {
            AddAdditionalPhotoClicked?.Invoke(this, e);
        }

        private void OnAddUnavailablePhotoButtonClicked(object sender, EventArgs e)
        {
            AddUnavailablePhotoClicked?.Invoke(this, e);
        }
    }
}
