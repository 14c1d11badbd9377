/*
 * Holds API settings: base address, network and photo upload timeouts, and keep-alive interval in
 * milliseconds.
 */
namespace Gallelio.InspectR.Options
{
    public class ApiOptions
    {
        public string BaseUrl { get; set; }
        public int NetworkTimeoutMs { get; set; }
        public int PhotoUploadTimeoutMs { get; set; }
        public int KeepAliveIntervalMs { get; set; }
    }
}
