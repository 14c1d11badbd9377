// Stands in for Xamarin.Essentials' data types and exceptions that the app uses.
using System;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? Course { get; set; }
        public double? Speed { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeolocationRequest
    {
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>
    /// Only Android is defined in this stub, while the Xamarin.Essentials struct also offers other
    /// platforms such as iOS, UWP and Unknown.
    /// </summary>
    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public enum HapticFeedbackType { Click, LongPress }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException { }

    public class FeatureNotSupportedException : NotSupportedException { }
}
