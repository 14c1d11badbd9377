/*
 * Signature of AppErrorHandler.OnError: the error's source name and event arguments.
 */
namespace Gallelio.InspectR.Services
{
    public delegate void AppErrorEventHandler(string source, AppErrorEventArgs args);
}
