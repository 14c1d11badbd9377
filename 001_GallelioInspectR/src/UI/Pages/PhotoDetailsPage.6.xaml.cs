namespace Gallelio.InspectR.UI.Pages {
    using System;
    using System.Linq;
    using System.Reflection;
    using FFImageLoading.Forms;
    using Gallelio.InspectR.Extensions.Xaml;
    using Gallelio.InspectR.Utility.UI;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Xaml.Internals;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoDetailsPage : ContentPage, IPushedPopped {
        private sealed partial class eu {
            /// <summary>
            /// Builds one photo cell: a full image that opens on tap, an upload badge, and a
            /// centred spinner.
            /// </summary>
            internal object LoadDataTemplate() {
                var layout = new AbsoluteLayout();
                var nameScope = new NameScope();
                NameScope.SetNameScope(layout, nameScope);

                var photoImageView = new CachedImage();
                ((INameScope)nameScope).RegisterName("PhotoImageView", photoImageView);
                // StyleId falls back to the registered name so platform automation can find the
                // view.
                if (photoImageView.StyleId == null)
                    photoImageView.StyleId = "PhotoImageView";
                // With all flags set, 0, 0, 1, 1 makes the image fill the whole layout.
                AbsoluteLayout.SetLayoutBounds(photoImageView, new Rectangle(0.0, 0.0, 1.0, 1.0));
                AbsoluteLayout.SetLayoutFlags(photoImageView, AbsoluteLayoutFlags.All);
                // The cache key factory must be set before Source is bound so the first load
                // already uses the order photo key.
                photoImageView.CacheKeyFactory = (ICacheKeyFactory)((IMarkupExtension)new StaticResourceExtension { Key = "OrderPhotoCacheKeyFactory" })
                    .ProvideValue(CreateServiceProvider(typeof(CachedImage).GetRuntimeProperty("CacheKeyFactory"), nameScope, photoImageView, layout));
                var cacheTypeConverter = (IValueConverter)((IMarkupExtension)new StaticResourceExtension { Key = "PhotoCacheTypeConverter" })
                    .ProvideValue(CreateServiceProvider(typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope, photoImageView, layout));
                // The cache type is derived from the upload flag, so a photo's caching can change
                // once it is uploaded without rebuilding the template.
                photoImageView.SetBinding(CachedImage.CacheTypeProperty, new Binding("HasBeenUploaded", converter: cacheTypeConverter));
                var imageSourceConverter = (IValueConverter)((IMarkupExtension)new StaticResourceExtension { Key = "ImageSourceConverter" })
                    .ProvideValue(CreateServiceProvider(typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope, photoImageView, layout));
                photoImageView.SetBinding(CachedImage.SourceProperty, new Binding("ImageSource", converter: imageSourceConverter));
                photoImageView.Aspect = Aspect.AspectFit;

                var tapGestureRecognizer = new TapGestureRecognizer();
                var page = ((IMarkupExtension)new ReferenceExtension { Name = "Self" })
                    .ProvideValue(CreateServiceProvider(typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope, tapGestureRecognizer, photoImageView, layout));
                // The command lives on the page rather than on the photo, so the source is the
                // page found through the reference, while the parameter below stays the photo
                // binding context.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ImageTappedCommand", source: page));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                photoImageView.GestureRecognizers.Add(tapGestureRecognizer);
                layout.Children.Add(photoImageView);

                var uploadedFrame = new Frame {
                    Padding = new Thickness(2),
                    CornerRadius = 16f,
                    HasShadow = false
                };
                // Width and height of -1 let the badge size itself to its content, and with no
                // flags the 12 offsets are absolute device-independent units from the top-left
                // corner.
                AbsoluteLayout.SetLayoutBounds(uploadedFrame, new Rectangle(12.0, 12.0, -1.0, -1.0));
                AbsoluteLayout.SetLayoutFlags(uploadedFrame, AbsoluteLayoutFlags.None);
                var backgroundBinding = ((IMarkupExtension<BindingBase>)new ThemeColorExtension { Key = "ThemeBackgroundPrimary" })
                    .ProvideValue(CreateServiceProvider(VisualElement.BackgroundColorProperty, nameScope, uploadedFrame, layout));
                uploadedFrame.SetBinding(VisualElement.BackgroundColorProperty, backgroundBinding);
                // The badge stays hidden until the photo has been uploaded.
                uploadedFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBeenUploaded"));

                var uploadedIcon = new Image();
                var uploadedIconSource = new FontImageSource();
                uploadedIconSource.FontFamily = (string)((IMarkupExtension)new StaticResourceExtension { Key = "MaterialIconFont" })
                    .ProvideValue(CreateServiceProvider(FontImageSource.FontFamilyProperty, nameScope, uploadedIconSource, uploadedIcon, uploadedFrame, layout));
                uploadedIconSource.Glyph = "\udb80\udd60";
                uploadedIconSource.Color = (Color)((IMarkupExtension)new StaticResourceExtension { Key = "ThemeAccent" })
                    .ProvideValue(CreateServiceProvider(FontImageSource.ColorProperty, nameScope, uploadedIconSource, uploadedIcon, uploadedFrame, layout));
                uploadedIconSource.Size = 30;
                uploadedIcon.Source = uploadedIconSource;
                uploadedFrame.Content = uploadedIcon;
                layout.Children.Add(uploadedFrame);

                var loadingIndicator = new ActivityIndicator();
                // Only the position is proportional, so 0.5, 0.5 centres the spinner while it
                // keeps its natural size.
                AbsoluteLayout.SetLayoutBounds(loadingIndicator, new Rectangle(0.5, 0.5, -1.0, -1.0));
                AbsoluteLayout.SetLayoutFlags(loadingIndicator, AbsoluteLayoutFlags.PositionProportional);
                loadingIndicator.Color = (Color)((IMarkupExtension)new StaticResourceExtension { Key = "ThemeAccent" })
                    .ProvideValue(CreateServiceProvider(ActivityIndicator.ColorProperty, nameScope, loadingIndicator, layout));
                // The spinner follows the image view's own loading state, not the photo data, so
                // it runs while CachedImage fetches or decodes and stops once the image is shown.
                loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading", source: photoImageView));
                layout.Children.Add(loadingIndicator);
                return layout;
            }

            private IServiceProvider CreateServiceProvider(object targetProperty, INameScope nameScope, params object[] targets) {
                var serviceProvider = new XamlServiceProvider();
                // Each markup extension sees its own element chain first, then the enclosing
                // template's parent values, so StaticResource lookups walk outward from the
                // element to the page's resources.
                var valueTargetProvider = new SimpleValueTargetProvider(targets.Concat(parentValues).ToArray(), targetProperty, nameScope);
                serviceProvider.Add(typeof(IProvideValueTarget), valueTargetProvider);
                // The same provider answers both interfaces, so Reference lookups such as "Self"
                // resolve by name through the scopes of these targets and parents.
                serviceProvider.Add(typeof(IReferenceProvider), valueTargetProvider);
                return serviceProvider;
            }
        }
    }
}
