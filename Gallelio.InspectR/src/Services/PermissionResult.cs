/*
 * The four values a permission result can take.
 */
namespace Gallelio.InspectR.Services
{
    public enum PermissionResult
    {
        Granted,
        Denied,
        Unknown,
        Disabled
    }
}
