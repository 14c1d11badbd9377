using Xamarin.Essentials;

namespace Gallelio.InspectR.Utility
{
    /// <summary>
    /// The device and OS descriptions sent to the server with sign-in and error reports.
    /// </summary>
    public static class DeviceInfoUtility
    {
        public static string DeviceModelString => DeviceInfo.Manufacturer + " " + DeviceInfo.Model;

        public static string OsVersionString => $"{DeviceInfo.Platform} {DeviceInfo.Version} ({DeviceInfo.VersionString})";
    }
}
