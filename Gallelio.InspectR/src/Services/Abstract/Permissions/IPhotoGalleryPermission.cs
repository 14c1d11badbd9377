/*
 * Checks and requests photo gallery permission, both reporting a Xamarin.Essentials
 * PermissionStatus asynchronously.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Gallelio.InspectR.Services.Abstract.Permissions
{
    public interface IPhotoGalleryPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }
}
