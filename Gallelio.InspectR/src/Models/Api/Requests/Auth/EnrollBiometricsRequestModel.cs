/*
 * Carries the device unique id for a biometric enrollment request.
 */
namespace Gallelio.InspectR.Models.Api.Requests.Auth
{
    public class EnrollBiometricsRequestModel
    {
        public string UniqueId { get; set; }
    }
}
