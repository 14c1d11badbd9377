// Stands in for ExifLibNet's ExifLibrary through TagLibSharp: an image read from a stream keeps its bytes and gets in
// Properties the GPS, orientation and size tags its EXIF holds (none when TagLib cannot read it as a JPEG); Save writes
// the image with Properties as those EXIF tags, keeping its other tags and its pixels as they are.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TagLib;
using TagLib.IFD;
using TagLib.IFD.Entries;
using TagLib.IFD.Tags;

namespace ExifLibrary
{
    public class ImageFile
    {
        private readonly byte[] image;

        private ImageFile(byte[] image)
        {
            this.image = image;
            // An image that TagLib cannot read as a JPEG still gives an ImageFile here, with no
            // properties. ExifLibrary's FromStream instead throws NotValidImageFileException for a
            // file it does not recognise, and it reads formats other than JPEG, such as TIFF.
            try
            {
                using var file = Open(new MemoryStream(image), out IFDTag tag);
                foreach (ExifTag key in Enum.GetValues(typeof(ExifTag)))
                {
                    var (structure, directory, number) = Place(tag, key, false);
                    if (structure?.GetEntry(directory, number) is IFDEntry entry)
                        Properties.Add(Read(key, entry));
                }
            }
            catch (CorruptFileException)
            {
                // Not a JPEG: no tags, and SkiaSharp rejects the image afterwards.
            }
        }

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

        public void Save(Stream stream) => Tagged().WriteTo(stream);

        public Task SaveAsync(Stream stream) => Tagged().CopyToAsync(stream);

        /// <summary>The image with its tags of ExifTag replaced by Properties, rewound.</summary>
        private MemoryStream Tagged()
        {
            var buffer = new MemoryStream();
            buffer.Write(image, 0, image.Length);
            buffer.Seek(0, SeekOrigin.Begin);
            using (var file = Open(buffer, out IFDTag tag))
            {
                foreach (ExifTag key in Enum.GetValues(typeof(ExifTag)))
                {
                    var (structure, directory, number) = Place(tag, key, false);
                    structure?.RemoveTag(directory, number);
                }
                foreach (var property in Properties)
                {
                    var (structure, directory, number) = Place(tag, property.Tag, true);
                    structure.SetEntry(directory, Entry(number, property.Value));
                }
                file.Save();
            }
            buffer.Seek(0, SeekOrigin.Begin);
            return buffer;
        }

        private static TagLib.File Open(Stream stream, out IFDTag tag)
        {
            var file = new TagLib.Jpeg.File(new StreamAbstraction(stream), ReadStyle.None);
            tag = (IFDTag)file.GetTag(TagTypes.TiffIFD, true);
            return file;
        }

        /// <summary>Where a tag lives: IFD0, IFD1 (the thumbnail's) or the GPS IFD, which is made only when create is set.</summary>
        private static (IFDStructure structure, int directory, ushort number) Place(IFDTag tag, ExifTag key, bool create)
        {
            switch (key)
            {
                case ExifTag.Orientation: return (tag.Structure, 0, (ushort)IFDEntryTag.Orientation);
                case ExifTag.ThumbnailOrientation: return (tag.Structure, 1, (ushort)IFDEntryTag.Orientation);
                case ExifTag.ImageWidth: return (tag.Structure, 0, (ushort)IFDEntryTag.ImageWidth);
                case ExifTag.ImageLength: return (tag.Structure, 0, (ushort)IFDEntryTag.ImageLength);
            }
            var gps = create ? tag.GPSIFD : (tag.Structure.GetEntry(0, IFDEntryTag.GPSIFD) as SubIFDEntry)?.Structure;
            return (gps, 0, (ushort)(GPSEntryTag)Enum.Parse(typeof(GPSEntryTag), key.ToString()));
        }

        private static ExifProperty Read(ExifTag key, IFDEntry entry)
        {
            switch (key)
            {
                case ExifTag.GPSLatitude:
                case ExifTag.GPSLongitude:
                    var position = ((RationalArrayIFDEntry)entry).Values;
                    return new GPSLatitudeLongitude(key, (float)position[0], (float)position[1], (float)position[2]);
                case ExifTag.GPSTimeStamp:
                    var time = ((RationalArrayIFDEntry)entry).Values;
                    return new GPSTimeStamp(key, (float)time[0], (float)time[1], (float)time[2]);
                case ExifTag.GPSLatitudeRef:
                    return new ExifProperty(key, ((StringIFDEntry)entry).Value == "S" ? GPSLatitudeRef.South : GPSLatitudeRef.North);
                case ExifTag.GPSLongitudeRef:
                    return new ExifProperty(key, ((StringIFDEntry)entry).Value == "W" ? GPSLongitudeRef.West : GPSLongitudeRef.East);
                case ExifTag.GPSAltitude:
                    return new ExifProperty(key, (double)((RationalIFDEntry)entry).Value);
                case ExifTag.GPSAltitudeRef:
                    return new ExifProperty(key, (GPSAltitudeRef)((ByteIFDEntry)entry).Value);
                case ExifTag.GPSDateStamp:
                    return new ExifProperty(key, DateTime.ParseExact(((StringIFDEntry)entry).Value, "yyyy:MM:dd", CultureInfo.InvariantCulture));
                case ExifTag.ImageWidth:
                case ExifTag.ImageLength:
                    return new ExifProperty(key, (int)Number(entry));
                default:
                    return new ExifProperty(key, (Orientation)Number(entry));
            }
        }

        private static uint Number(IFDEntry entry) => entry is ShortIFDEntry shortEntry ? shortEntry.Value : ((LongIFDEntry)entry).Value;

        private static IFDEntry Entry(ushort number, object value)
        {
            switch (value)
            {
                case float[] values: return new RationalArrayIFDEntry(number, values.Select(v => ToRational(v)).ToArray());
                case double altitude: return new RationalIFDEntry(number, ToRational(altitude));
                case GPSLatitudeRef latitudeRef: return new StringIFDEntry(number, latitudeRef == GPSLatitudeRef.North ? "N" : "S");
                case GPSLongitudeRef longitudeRef: return new StringIFDEntry(number, longitudeRef == GPSLongitudeRef.East ? "E" : "W");
                case GPSAltitudeRef altitudeRef: return new ByteIFDEntry(number, (byte)altitudeRef);
                case DateTime date: return new StringIFDEntry(number, date.ToString("yyyy:MM:dd", CultureInfo.InvariantCulture));
                case Orientation orientation: return new ShortIFDEntry(number, (ushort)orientation);
                default: return new LongIFDEntry(number, Convert.ToUInt32(value));
            }
        }

        /// <summary>Four decimals, about 3 mm in seconds of arc.</summary>
        private static Rational ToRational(double value) => new Rational((uint)Math.Round(value * 10000), 10000);

        private class StreamAbstraction : TagLib.File.IFileAbstraction
        {
            public StreamAbstraction(Stream stream) => ReadStream = stream;

            public string Name => "image.jpg";

            public Stream ReadStream { get; }

            public Stream WriteStream => ReadStream;

            public void CloseStream(Stream stream)
            {
            }
        }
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

    /// <summary>
    /// Only these twelve tags are read or written in this stub; any other EXIF tag in the image is
    /// never put in Properties. ExifLibrary's ExifTag and ImageFile cover the full EXIF tag set.
    /// </summary>
    public enum ExifTag
    {
        GPSLatitude, GPSLatitudeRef, GPSLongitude, GPSLongitudeRef, GPSAltitude, GPSAltitudeRef, GPSDateStamp, GPSTimeStamp,
        Orientation, ThumbnailOrientation, ImageWidth, ImageLength
    }

    public enum GPSLatitudeRef { North, South }

    public enum GPSLongitudeRef { East, West }

    public enum GPSAltitudeRef { AboveSeaLevel, BelowSeaLevel }

    /// <summary>
    /// Only Normal is named in this stub, so any other orientation read from an image comes back as
    /// an unnamed cast of its number. ExifLibrary's Orientation names the other EXIF orientations
    /// as well.
    /// </summary>
    public enum Orientation { Normal = 1 }
}
