// Stands in for Xamarin.Essentials' Permissions: every permission is granted unless denied.txt in the device folder
// names it (its class name, e.g. LocationWhenInUse, or one of its Android permissions), one name a line. The first
// request of each permission is shown on the host's screen as "[permission] Name: Status".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        private static readonly HashSet<string> asked = new HashSet<string>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                var path = DeviceFolder.Path("denied.txt");
                var denied = new HashSet<string>(File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0],
                                                 StringComparer.OrdinalIgnoreCase);
                var isDenied = denied.Contains(GetType().Name) || RequiredPermissions.Any(p => denied.Contains(p.androidPermission));
                return Task.FromResult(isDenied ? PermissionStatus.Denied : PermissionStatus.Granted);
            }

            public override async Task<PermissionStatus> RequestAsync()
            {
                var status = await CheckStatusAsync();
                lock (asked)
                    if (asked.Add(GetType().Name))
                        Console.WriteLine($"[permission] {GetType().Name}: {status}");
                return status;
            }
        }

        public class Camera : BasePlatformPermission { }
        public class LocationWhenInUse : BasePlatformPermission { }
        public class Phone : BasePlatformPermission { }
        public class StorageRead : BasePlatformPermission { }
    }
}
