/*
 * Declares the photo gallery permission as needing external storage read and write access, both
 * requested at runtime.
 */
using Xamarin.Essentials;

namespace Gallelio.InspectR.Droid.Services.Permissions
{
    public class AndroidPhotoGalleryPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, Gallelio.InspectR.Services.Abstract.Permissions.IPhotoGalleryPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
        {
            (Android.Manifest.Permission.ReadExternalStorage, true),
            (Android.Manifest.Permission.WriteExternalStorage, true)
        };
    }
}
