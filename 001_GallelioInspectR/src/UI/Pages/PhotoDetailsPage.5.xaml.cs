using Humanizer;
using Humanizer.Bytes;
using InspectR.Services.Exif;
using Gallelio.InspectR.Models.Consts;
using Gallelio.InspectR.Models.Helper;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.AddressFormatting;
using Gallelio.InspectR.Services.Exif;
using Gallelio.InspectR.Services.Maps;
using Gallelio.InspectR.Services.Settings;
using Gallelio.InspectR.Services.Theming;
using Gallelio.InspectR.Services.Thumbnail;
using Gallelio.InspectR.Utility.UI;
using Gallelio.InspectR.ViewModels.Current.PhotoVM;
using Gallelio.InspectR.ViewModels.Helper;
using FFImageLoading.Forms;
using Nito.AsyncEx;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Async = System.Threading.Tasks.Task;

namespace Gallelio.InspectR.UI.Pages
{
    /// <summary>
    /// Page that shows metadata on a photo along with some useful info
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoDetailsPage : ContentPage, IPushedPopped
    {
        private bool _debug = false;
        private AddressFormatService _addressFormatter = AddressFormatService.Instance;


        /// <summary>
        /// Template that shows a <see cref="SelectableLabel"/> with its name and group
        /// </summary>
        private static readonly DataTemplate SelectableLabelTemplate = new DataTemplate(() =>
        {
            var name = new Label();
            // Bound paths go through Value, so each item is a wrapper whose Value carries Name and
            // GroupName.
            name.SetBinding(Label.TextProperty, "Value.Name");

            var group = new Label();
            group.SetBinding(Label.TextProperty, "Value.GroupName");

            return new StackLayout { Children = { name, group } };
        });


        /// <summary>
        /// Creates a new <see cref="Photo"/> details page
        /// </summary>
        public PhotoDetailsPage()
        {
            // The empty view model is set before InitializeComponent so the XAML bindings resolve
            // against a non-null context while the page is built.
            BindingContext = new EmptyPhotoDetailViewModel();
            InitializeComponent();

            XYZList.ItemsSource = Metadata;
        }


        /// <summary>
        /// Creates a new <see cref="Photo"/> details page for a single photo
        /// </summary>
        /// <param name="photo">The photo to display</param>
        [SuppressMessage("Style", "IDE0060")]
        public PhotoDetailsPage(Photo photo) : this()
        {
            // Replaces the empty view model set by the parameterless constructor, which has
            // already run through this().
            BindingContext = new PhotoDetailViewModel(new[] { photo });
        }


        /// <summary>
        /// Creates a new <see cref="Photo"/> details page for a collection of photos
        /// </summary>
        /// <param name="photos">The photos to display</param>
        [SuppressMessage("Style", "IDE0060")]
        public PhotoDetailsPage(IEnumerable<Photo> photos) : this()
        {
            BindingContext = new PhotoDetailViewModel(photos);
        }


        /// <inheritdoc/>
        protected override async void OnAppearing()
        {
            // Waits for whichever comes first: a size allocation or the appearing signal. WhenAny
            // takes only the first, so one of the two events is enough to continue.
            await Async.WhenAny(
                this.Wait(ref SizeAllocationChanged),
                this.Wait(ref AppearingFinished)
            );

            // The sky view is redrawn only after it has a size; invalidating before layout would
            // have nothing to draw into.
            await SkyView.SafeSizedAsync();

            // Yields so any pending layout work on the UI thread can run before the redraw is
            // requested.
            await Async.Yield();

            SkyView.Invalidate();
            await SkyView.InvalidateAsync();
        }



        /// <summary>
        /// Record the time when we finish appearing
        /// </summary>
        public static int AppearingFinished = int.MaxValue;


        /// <summary>
        /// Checks if <see cref="OnSizeAllocated"/> has been called
        /// </summary>
        public static int SizeAllocationChanged = int.MaxValue;


        /// <inheritdoc/>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Stores the tick count of the latest size allocation. The field is static, so every
            // instance of this page shares one value, and int.MaxValue stands for no allocation
            // yet.
            SizeAllocationChanged = Environment.TickCount;
        }


        /// <summary>
        /// Invoked before we are on the navigation stack
        /// </summary>
        public void WasPushed()
        {
            if (Device.RuntimePlatform == Device.iOS)
                CurrentPage.ContainingWindow.PageSheetEnabled = true;
        }


        /// <summary>
        /// Invoked after we've been removed from the navigation stack
        /// </summary>
        public void WasPopped()
        {
            return;
        }
    }
}
