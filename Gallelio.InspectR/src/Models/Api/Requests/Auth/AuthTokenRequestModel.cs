/*
 * Carries a token request: the auth method, a token, a username and password, plus the device
 * unique id and the app, device and OS versions.
 */
namespace Gallelio.InspectR.Models.Api.Requests.Auth
{
    public class AuthTokenRequestModel
    {
        public string AuthMethod { get; set; }
        public string AuthToken { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string UniqueId { get; set; }
        public string AppVersion { get; set; }
        public string DeviceVersion { get; set; }
        public string OsVersion { get; set; }
    }
}
