using System;
using System.Threading.Tasks;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.UI.Dialogs;

namespace Gallelio.InspectR.Utility
{
    /// <summary>
    /// Shows errors in the error dialog and reports them to the server, whose error id the dialog
    /// shows so the user can quote it.
    /// </summary>
    public static class ErrorUtility
    {
        private const string ErrorReportDataKey = "ErrorReport";

        private static readonly object ReportLock = new object();

        /// <summary>
        /// Returns the server's error id, or null when the report could not be sent. Each exception
        /// is reported once; a later call gets the first report's result, so App's report and the
        /// dialog it shows share one error id.
        /// </summary>
        public static Task<int?> ReportErrorAsync(Exception exception)
        {
            lock (ReportLock)
            {
                if (exception.Data[ErrorReportDataKey] is Task<int?> report)
                    return report;

                report = SendErrorReportAsync(exception);
                exception.Data[ErrorReportDataKey] = report;

                return report;
            }
        }

        public static Task ShowErrorMessageAsync(Exception exception) => exception.ShowErrorMessageAsync(true);

        /// <summary>
        /// With reportError the error is reported first and the dialog shows its error id. An
        /// ApiCallException marked with SuppressErrorDialog shows nothing.
        /// </summary>
        public static async Task ShowErrorMessageAsync(this Exception exception, bool reportError)
        {
            var apiCallException = exception as ApiCallException;
            if (apiCallException?.ErrorDialogSuppressed == true)
                return;

            int? errorId = reportError ? await ReportErrorAsync(exception) : null;

            await ShowErrorDialogAsync(apiCallException?.UserFriendlyMessage ?? exception.Message, errorId);
        }

        public static Task ShowErrorMessageAsync(string message) => ShowErrorDialogAsync(message, null);

        private static async Task ShowErrorDialogAsync(string message, int? errorId)
        {
            await AsyncHelper.SwitchToUIThreadAsync();

            // The id is shown as well as offered for copying, so the user can read it out.
            if (errorId.HasValue)
                message += $"\n\nError ID: {errorId}";

            await new ErrorDialog().ShowDialogAsync("Error", message, errorId);
        }

        private static async Task<int?> SendErrorReportAsync(Exception exception)
        {
            try
            {
                return await Dependency.For<LoggingApi>().ReportErrorAsync(exception);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(ErrorUtility), "Unable to report an error to the server:");
                Log.Error(nameof(ErrorUtility), ex.ToString());
                return null;
            }
        }
    }
}
