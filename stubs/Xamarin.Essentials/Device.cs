// Stands in for Xamarin.Essentials' device APIs: Connectivity and DeviceInfo read this machine; Geolocation reads
// location.txt in the device folder; Clipboard is kept in memory; Map, HapticFeedback and AppInfo.ShowSettingsUI are
// shown on the host's screen (one "[tag] text" line on Console.Out); no maps app when no_maps.txt is in the device folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        private static IEnumerable<NetworkInterface> Up() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        public static NetworkAccess NetworkAccess => Up().Any() ? NetworkAccess.Internet : NetworkAccess.None;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => Up().Select(i => i.NetworkInterfaceType switch
        {
            NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
            NetworkInterfaceType.Ethernet => ConnectionProfile.Ethernet,
            NetworkInterfaceType.GigabitEthernet => ConnectionProfile.Ethernet,
            NetworkInterfaceType.Wwanpp => ConnectionProfile.Cellular,
            NetworkInterfaceType.Wwanpp2 => ConnectionProfile.Cellular,
            _ => ConnectionProfile.Unknown
        }).Distinct().ToList();
    }

    public static class DeviceInfo
    {
        private const string Dmi = "/sys/class/dmi/id/";

        public static string Manufacturer => File.Exists(Dmi + "sys_vendor") ? File.ReadAllText(Dmi + "sys_vendor").Trim() : "unknown";
        public static string Model => File.Exists(Dmi + "product_name") ? File.ReadAllText(Dmi + "product_name").Trim() : Environment.MachineName;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => RuntimeInformation.OSDescription;
    }

    public static class Geolocation
    {
        /// <summary>The fix in location.txt, stamped with the file's time; null when there is no file.</summary>
        public static Task<Location> GetLastKnownLocationAsync() => FixAsync(fresh: false);

        /// <summary>The fix in location.txt, stamped now; null when there is no file.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => FixAsync(fresh: true);

        private static async Task<Location> FixAsync(bool fresh)
        {
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted");
            var path = DeviceFolder.Path("location.txt");
            if (!File.Exists(path))
                return null;
            var parts = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture))
            {
                Timestamp = fresh ? DateTimeOffset.UtcNow : new DateTimeOffset(File.GetLastWriteTimeUtc(path))
            };
        }
    }

    public static class Clipboard
    {
        private static volatile string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }

    public static class Map
    {
        /// <summary>Fails as Android does when no maps app is installed: no_maps.txt in the device folder.</summary>
        public static Task OpenAsync(Location location)
        {
            if (File.Exists(DeviceFolder.Path("no_maps.txt")))
                return Task.FromException(new FeatureNotSupportedException());
            Console.WriteLine(FormattableString.Invariant($"[map] opened at {location.Latitude} {location.Longitude}"));
            return Task.CompletedTask;
        }
    }

    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type) => Console.WriteLine($"[haptic] {type}");
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => Console.WriteLine("[settings] app settings opened");
    }
}
