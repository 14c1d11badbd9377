using Xamarin.Essentials;
using MAR = Plugin.Media.Abstractions;

namespace Gallelio.InspectR.Extensions {
    public static class CrossMediaExtensions {
        /// <summary>
        /// Missing altitude, course and speed become 0, while missing accuracy becomes
        /// double.MaxValue so it reads as the worst possible accuracy.
        /// </summary>
        public static MAR.Location ToMediaLocation(this Location x)
            => new MAR.Location {
                Altitude = x.Altitude ?? 0,
                Direction = x.Course ?? 0,
                Latitude = x.Latitude,
                Longitude = x.Longitude,
                HorizontalAccuracy = x.Accuracy.HasValue ? x.Accuracy.Value : double.MaxValue,
                Speed = x.Speed ?? 0,
                Timestamp = x.Timestamp.UtcDateTime
            };
    }
}
