/*
 * Exception for failed API calls that carries the API's error messages and the optional response.
 * It also turns those messages into one display string and a list of error codes. A caller can
 * mark an instance so that no error dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallelio.InspectR.Models.Api;

namespace Gallelio.InspectR.Exceptions
{
    public class ApiCallException : Exception
    {
        public ApiCallException(ApiMessage error, ApiResponse response = null)
            : base(error?.Message ?? "An unknown error occurred")
        {
            // A null error gives an empty list, so UserFriendlyMessage falls back to the base
            // message.
            Errors = error == null
                ? new ApiMessage[0]
                : new[] { error };

            Response = response;
        }

        public ApiCallException(IEnumerable<ApiMessage> errors, ApiResponse response = null)
            : base("Multiple errors occurred")
        {
            Errors = errors.ToList();

            Response = response;
        }

        /// <summary>
        /// Errors stays null with this constructor, which is why ErrorCodes and UserFriendlyMessage
        /// use null checks.
        /// </summary>
        public ApiCallException(string message, Exception innerException = null, ApiResponse response = null)
            : base(message, innerException)
        {
            Response = response;
        }

        public IReadOnlyList<ApiMessage> Errors { get; }
        public ApiResponse Response { get; }

        public bool ErrorDialogSuppressed { get; private set; }

        public IList<string> ErrorCodes => Errors?.Select(e => e.Code).ToList() ?? new List<string>();

        /// <summary>
        /// With two messages "A" and "B" this gives "A; B"; with one it gives that message; with
        /// none or null it gives Message.
        /// </summary>
        public string UserFriendlyMessage =>
            Errors?.Any() == true
                ? Errors.Count == 1
                    ? Errors.Single().Message
                    : string.Join("; ", Errors.Select(e => e.Message))
                : Message;

        /// <summary>
        /// Returns the same instance so it can be chained in a throw expression.
        /// </summary>
        public ApiCallException SuppressErrorDialog()
        {
            ErrorDialogSuppressed = true;

            return this;
        }
    }
}
