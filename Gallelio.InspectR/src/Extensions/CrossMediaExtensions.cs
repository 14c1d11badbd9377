/*
 * Converts an Essentials Location into the media plugin's Location. A missing altitude, course or
 * speed becomes 0, a missing accuracy becomes double.MaxValue, and the timestamp is converted to
 * UTC.
 */
using Xamarin.Essentials;
using MediaAbstractions = Plugin.Media.Abstractions;

namespace Gallelio.InspectR.Extensions {
    public static class CrossMediaExtensions {
        public static MediaAbstractions.Location ToMediaLocation(this Location location)
            => new MediaAbstractions.Location {
                Altitude = location.Altitude ?? 0,
                Direction = location.Course ?? 0,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                HorizontalAccuracy = location.Accuracy.HasValue ? location.Accuracy.Value : double.MaxValue,
                Speed = location.Speed ?? 0,
                Timestamp = location.Timestamp.UtcDateTime
            };
    }
}
