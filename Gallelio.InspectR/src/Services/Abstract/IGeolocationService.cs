/*
 * Checks for, and requests, precise location access, each returning a boolean asynchronously.
 */
using System.Threading.Tasks;

namespace Gallelio.InspectR.Services.Abstract
{
    public interface IGeolocationService
    {
        Task<bool> CheckForPreciseLocationAsync();
        Task<bool> RequestPreciseLocationAsync();
    }
}
