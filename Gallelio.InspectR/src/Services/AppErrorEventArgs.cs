/*
 * Carries an exception to error-event handlers, with a flag that lets the raiser ask handlers not
 * to show an error dialog.
 */
using System;

namespace Gallelio.InspectR.Services
{
    public class AppErrorEventArgs : EventArgs
    {
        public AppErrorEventArgs(Exception exception, bool suppressErrorDialog = false)
        {
            Exception = exception;
            SuppressErrorDialog = suppressErrorDialog;
        }

        public Exception Exception { get; }

        public bool SuppressErrorDialog { get; }
    }
}
