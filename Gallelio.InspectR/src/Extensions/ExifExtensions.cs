/*
 * Writes a Location into an image's EXIF GPS tags. SetGpsTagsFromLocation first clears the old GPS
 * tags and then converts latitude and longitude to degree-minute-second triples with
 * DecimalDegreesToDMS. It stores each sign as a North/South or East/West reference and splits the
 * timestamp into a date and a time of day with the private TimeSpan deconstructor.
 */
using System;
using ExifLibrary;
using Xamarin.Essentials;

namespace Gallelio.InspectR.Extensions {
    public static class ExifExtensions {
        public static void SetGpsTagsFromLocation(this ImageFile imageExif, Location location) {
            // Clearing first means an earlier altitude does not survive when the new location has
            // none, because the altitude tags are only written again below when the altitude is
            // known.
            imageExif.Properties.Remove(ExifTag.GPSLatitude);
            imageExif.Properties.Remove(ExifTag.GPSLatitudeRef);
            imageExif.Properties.Remove(ExifTag.GPSLongitude);
            imageExif.Properties.Remove(ExifTag.GPSLongitudeRef);
            imageExif.Properties.Remove(ExifTag.GPSAltitude);
            imageExif.Properties.Remove(ExifTag.GPSAltitudeRef);
            imageExif.Properties.Remove(ExifTag.GPSDateStamp);
            imageExif.Properties.Remove(ExifTag.GPSTimeStamp);

            (float latitudeDegrees, float latitudeMinutes, float latitudeSeconds) = DecimalDegreesToDMS((float)Math.Abs(location.Latitude));
            (float longitudeDegrees, float longitudeMinutes, float longitudeSeconds) = DecimalDegreesToDMS((float)Math.Abs(location.Longitude));
            (float hours, float minutes, float seconds) = location.Timestamp.TimeOfDay;
            // Absolute values went into the DMS conversion, so the stored triples are non-negative
            // and the hemisphere is held only in the Ref tags.
            imageExif.Properties.Set(new GPSLatitudeLongitude(ExifTag.GPSLatitude, latitudeDegrees, latitudeMinutes, latitudeSeconds));
            imageExif.Properties.Set(ExifTag.GPSLatitudeRef, location.Latitude >= 0 ? GPSLatitudeRef.North : GPSLatitudeRef.South);
            imageExif.Properties.Set(new GPSLatitudeLongitude(ExifTag.GPSLongitude, longitudeDegrees, longitudeMinutes, longitudeSeconds));
            imageExif.Properties.Set(ExifTag.GPSLongitudeRef,
                                     location.Longitude >= 0 ? GPSLongitudeRef.East : GPSLongitudeRef.West);
            imageExif.Properties.Set(ExifTag.GPSDateStamp, location.Timestamp.Date);
            imageExif.Properties.Set(new GPSTimeStamp(ExifTag.GPSTimeStamp, hours, minutes, seconds));
            if (location.Altitude.HasValue) {
                // The EXIF altitude is stored as a magnitude, and its sign moves into
                // GPSAltitudeRef as above or below sea level.
                imageExif.Properties.Set(ExifTag.GPSAltitude, Math.Abs(location.Altitude.Value));
                imageExif.Properties.Set(ExifTag.GPSAltitudeRef,
                                         location.Altitude.Value >= 0 ? GPSAltitudeRef.AboveSeaLevel : GPSAltitudeRef.BelowSeaLevel);
            }
        }

        /// <summary>
        /// Example: 37.7749 gives degrees 37, minutes floor(60 × 0.7749) = 46, and seconds 2789.64
        /// − 2760 = 29.64. Only the degrees carry the sign, so −37.7749 gives (−37, 46, 29.64).
        /// Float rounding can shift the seconds slightly.
        /// </summary>
        public static (float degrees, float minutes, float seconds) DecimalDegreesToDMS(float decimalValue) {
            var absoluteValue = Math.Abs(decimalValue);
            var degrees = (float)Math.Floor(absoluteValue);
            var minutes = (float)Math.Floor(60 * Math.Abs(absoluteValue - degrees));
            var seconds = (3600 * Math.Abs(absoluteValue - degrees)) - (60 * minutes);

            return (Math.Sign(decimalValue) * degrees, minutes, seconds);
        }

        /// <summary>
        /// Takes the Hours, Minutes and Seconds components, so fractional seconds are dropped.
        /// </summary>
        private static void Deconstruct(this TimeSpan timeSpan, out float hours, out float minutes, out float seconds) {
            hours = timeSpan.Hours;
            minutes = timeSpan.Minutes;
            seconds = timeSpan.Seconds;
        }
    }
}
