using System;
using Gallelio.InspectR.Exceptions;

namespace Gallelio.InspectR.Services
{
    /// <summary>
    /// The one place errors caught anywhere in the app are raised to; App listens on OnError to log
    /// them, report them and show the error dialog.
    /// </summary>
    public class AppErrorHandler
    {
        public event AppErrorEventHandler OnError;

        /// <summary>
        /// An ApiCallException that was marked with SuppressErrorDialog stays quiet even when the
        /// caller asks for the dialog.
        /// </summary>
        public void RaiseError(string source, Exception exception, bool suppressErrorDialog = false)
        {
            bool suppressed = suppressErrorDialog || (exception as ApiCallException)?.ErrorDialogSuppressed == true;

            OnError?.Invoke(source, new AppErrorEventArgs(exception, suppressed));
        }
    }
}
