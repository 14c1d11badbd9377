// Stands in for ExifLibNet's ExifLibrary: an image read from a stream keeps its bytes and a list of the tags set on it;
// Save writes the image bytes as read (the tags are not encoded into the file).
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace ExifLibrary
{
    public class ImageFile
    {
        private readonly byte[] image;

        private ImageFile(byte[] image) => this.image = image;

        public ExifPropertyCollection Properties { get; } = new ExifPropertyCollection();

        public static ImageFile FromStream(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return new ImageFile(buffer.ToArray());
        }

        public static async Task<ImageFile> FromStreamAsync(Stream stream)
        {
            var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            return new ImageFile(buffer.ToArray());
        }

        public void Save(Stream stream) => stream.Write(image, 0, image.Length);

        public Task SaveAsync(Stream stream) => stream.WriteAsync(image, 0, image.Length);
    }

    public class ExifPropertyCollection : Collection<ExifProperty>
    {
        public void Set(ExifProperty item)
        {
            Remove(item.Tag);
            Add(item);
        }

        public void Set(ExifTag key, object value) => Set(new ExifProperty(key, value));

        public bool Remove(ExifTag key)
        {
            var removed = false;
            for (var i = Count - 1; i >= 0; i--)
                if (this[i].Tag == key)
                {
                    RemoveAt(i);
                    removed = true;
                }
            return removed;
        }
    }

    public class ExifProperty
    {
        public ExifProperty(ExifTag tag, object value)
        {
            Tag = tag;
            Value = value;
        }

        public ExifTag Tag { get; }
        public object Value { get; }
    }

    public class GPSLatitudeLongitude : ExifProperty
    {
        public GPSLatitudeLongitude(ExifTag tag, float degrees, float minutes, float seconds)
            : base(tag, new[] { degrees, minutes, seconds }) { }
    }

    public class GPSTimeStamp : ExifProperty
    {
        public GPSTimeStamp(ExifTag tag, float hours, float minutes, float seconds)
            : base(tag, new[] { hours, minutes, seconds }) { }
    }

    public enum ExifTag
    {
        GPSLatitude, GPSLatitudeRef, GPSLongitude, GPSLongitudeRef, GPSAltitude, GPSAltitudeRef, GPSDateStamp, GPSTimeStamp,
        Orientation, ThumbnailOrientation, ImageWidth, ImageLength
    }

    public enum GPSLatitudeRef { North, South }

    public enum GPSLongitudeRef { East, West }

    public enum GPSAltitudeRef { AboveSeaLevel, BelowSeaLevel }

    public enum Orientation { Normal = 1 }
}
