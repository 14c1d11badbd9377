// Stands in for Xamarin.FFImageLoading.Forms' CachedImage and ICacheKeyFactory, and .Svg.Forms' SvgCachedImage: a view
// that, whenever its Source is set, loads it (a URI through the HttpClient configured in ImageService, a file, a bare
// file name from the app's Assets/ beside it, or a stream such as an embedded resource) into the caches under the key
// its CacheKeyFactory gives, IsLoading meanwhile.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public interface ICacheKeyFactory
    {
        string GetKey(ImageSource imageSource, object bindingContext);
    }

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource), typeof(CachedImage), propertyChanged: (b, o, n) => ((CachedImage)b).Load());
        public static readonly BindableProperty CacheTypeProperty = BindableProperty.Create(nameof(CacheType), typeof(CacheType?), typeof(CachedImage));
        public static readonly BindableProperty CacheKeyFactoryProperty = BindableProperty.Create(nameof(CacheKeyFactory), typeof(ICacheKeyFactory), typeof(CachedImage));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);
        /// <summary>
        /// Stored only: nothing in this stub reads it, so no image is ever downsampled, whereas the
        /// real CachedImage scales the decoded image down to the view's size when it is true.
        /// </summary>
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage));
        public static readonly BindableProperty LoadingDelayProperty = BindableProperty.Create(nameof(LoadingDelay), typeof(int?), typeof(CachedImage));
        private static readonly BindablePropertyKey IsLoadingPropertyKey = BindableProperty.CreateReadOnly(nameof(IsLoading), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty IsLoadingProperty = IsLoadingPropertyKey.BindableProperty;

        private int loads;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public CacheType? CacheType { get => (CacheType?)GetValue(CacheTypeProperty); set => SetValue(CacheTypeProperty, value); }
        public ICacheKeyFactory CacheKeyFactory { get => (ICacheKeyFactory)GetValue(CacheKeyFactoryProperty); set => SetValue(CacheKeyFactoryProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public int? LoadingDelay { get => (int?)GetValue(LoadingDelayProperty); set => SetValue(LoadingDelayProperty, value); }
        public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); private set => SetValue(IsLoadingPropertyKey, value); }

        private async void Load()
        {
            var load = ++loads;
            var source = Source;
            if (source == null)
            {
                IsLoading = false;
                return;
            }
            IsLoading = true;
            // Yields first, so the key is taken once the bindings set together with the source are in place.
            await Task.Yield();
            if (LoadingDelay > 0)
                await Task.Delay(LoadingDelay.Value);
            if (load != loads)
                return;
            var key = CacheKeyFactory?.GetKey(source, BindingContext)
                      ?? (source as UriImageSource)?.Uri?.ToString() ?? (source as FileImageSource)?.File;
            try
            {
                await ((ImageService)ImageService.Instance).LoadAsync(key, CacheType, client => FetchAsync(source, client));
            }
            catch (Exception e)
            {
                Console.WriteLine($"[log] E/FFImageLoading: {key ?? source.ToString()}: {e.Message}");
            }
            if (load == loads)
                IsLoading = false;
        }

        private static async Task<byte[]> FetchAsync(ImageSource source, HttpClient client)
        {
            switch (source)
            {
                case UriImageSource uri:
                    return await client.GetByteArrayAsync(uri.Uri);
                case FileImageSource file:
                    // A name that is no file here is one of the app's bundled assets, as on Android.
                    return File.ReadAllBytes(File.Exists(file.File) ? file.File : Path.Combine(AppContext.BaseDirectory, "Assets", file.File));
                case StreamImageSource stream:
                    using (var data = await stream.Stream(CancellationToken.None))
                    using (var buffer = new MemoryStream())
                    {
                        await data.CopyToAsync(buffer);
                        return buffer.ToArray();
                    }
                default:
                    throw new NotSupportedException($"{source.GetType().Name} is not supported");
            }
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// The body is empty, so an SVG source loads as plain bytes exactly like any other image; the
    /// real SvgCachedImage parses the SVG and renders it to a bitmap.
    /// </summary>
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }
}
