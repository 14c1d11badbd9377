/*
 * Holds two request bodies: one reports an error with its stack trace and device details, and the
 * other submits logs with credentials, comments and the app version.
 */
namespace Gallelio.InspectR.Models.Api.Requests.Logging
{
    public class ReportErrorRequestModel
    {
        public string StackTrace { get; set; }
        public string UniqueID { get; set; }
        public string AppVersion { get; set; }
        public string OsVersion { get; set; }
        public string DeviceModel { get; set; }
    }

    public class SubmitLogsRequestModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string UniqueID { get; set; }
        public string Comments { get; set; }
        public string AppVersion { get; set; }
    }
}
