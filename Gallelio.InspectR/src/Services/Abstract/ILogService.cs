/*
 * Logs messages at five levels, from Verbose to Error, plus a separate Activity channel. Each
 * method takes a tag and a message string.
 */
namespace Gallelio.InspectR.Services.Abstract
{
    public interface ILogService
    {
        void Verbose(string tag, string message);

        void Debug(string tag, string message);

        void Info(string tag, string message);

        void Warn(string tag, string message);

        void Error(string tag, string message);

        void Activity(string tag, string message);
    }
}
