/*
 * Gives FFImageLoading a cache key based on the bound item instead of the image source. An
 * OrderPhoto, or a PhotoLabel's MainPhoto, is keyed by its full file path in Normal mode or by its
 * thumbnail path in Thumbnail mode. Any other binding context falls back to the image source's
 * string form.
 */
using FFImageLoading.Forms;
using Gallelio.InspectR.Models.Realm;
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility
{
    public class OrderPhotoCacheKeyFactory : ICacheKeyFactory
    {
        public KeyMode Mode { get; set; } = KeyMode.Normal;

        public string GetKey(ImageSource imageSource, object bindingContext)
        {
            string CacheKeyFor(OrderPhoto photo)
            {
                switch (Mode)
                {
                    case KeyMode.Normal:
                        return photo.FilePath;
                    case KeyMode.Thumbnail:
                        return photo.ThumbFilePath;
                    default:
                        return null;
                }
            }

            switch (bindingContext)
            {
                case OrderPhoto data:
                    return CacheKeyFor(data);
                case PhotoLabel label:
                    return CacheKeyFor(label.MainPhoto);
                default:
                    return imageSource.ToString();
            }
        }

        public enum KeyMode
        {
            Normal,
            Thumbnail
        }
    }
}
