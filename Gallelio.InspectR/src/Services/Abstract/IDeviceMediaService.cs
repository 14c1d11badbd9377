/*
 * Saves a photo stream to the gallery and verifies photo permissions, optionally reverifying
 * limited access.
 */
using System.IO;
using System.Threading.Tasks;

namespace Gallelio.InspectR.Services.Abstract
{
    public interface IDeviceMediaService
    {
        Task SavePhotoToGalleryAsync(Stream photoStream, string photoFilename);

        Task<bool> VerifyPhotoPermissionsAsync(bool reverifyLimited = true);
    }
}
