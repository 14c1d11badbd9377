namespace Gallelio.InspectR.Services.Abstract
{
    /// <summary>
    /// The platform's own log, written beside the log files.
    /// </summary>
    public interface INativeLogService : ILogService
    {
    }
}
