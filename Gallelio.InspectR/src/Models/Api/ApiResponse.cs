/*
 * Wraps an API call result with its data, session, messages and status, and turns error messages
 * into an exception. The generic and non-generic forms convert into each other by copying fields
 * and building new session and message objects.
 */
using Gallelio.InspectR.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Gallelio.InspectR.Models.Api
{
    public class ApiResponse<T>
    {
        public int? ResponseId { get; set; }
        public T Data { get; set; }
        public ApiSession Session { get; set; }
        public List<ApiMessage> Messages { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public bool CallSuccessful { get; set; }

        public ApiResponse AsNonGeneric()
        {
            return new ApiResponse {
                CallSuccessful = CallSuccessful, 
                ResponseId = ResponseId,
                Data = Data,
                Session = Session == null ? null : new ApiSession(Session),
                Messages = Messages?.Select(m => new ApiMessage(m))?.ToList(),
            };
        }

        /// <summary>
        /// Messages of Error or Critical severity count as errors, and a null list counts as none.
        /// One error uses the single-message exception and several use the list form; both carry a
        /// non-generic copy of this response.
        /// </summary>
        public void ThrowIfHasErrors()
        {
            var errors = Messages
                ?.Where(m => m.Severity == ApiMessageSeverity.Error || m.Severity == ApiMessageSeverity.Critical)
                ?.ToList() ?? new List<ApiMessage>();

            if (errors.Any())
            {
                if (errors.Count == 1)
                    throw new ApiCallException(errors.Single(), AsNonGeneric());
                throw new ApiCallException(errors, AsNonGeneric());
            }
        }
    }

    public class ApiResponse : ApiResponse<object> 
    {
        /// <summary>
        /// Data is kept only if it is a T, and otherwise becomes T's default; for example, a boxed
        /// 5 read with AsGeneric&lt;string&gt; gives null.
        /// </summary>
        public ApiResponse<T> AsGeneric<T>() => new ApiResponse<T>
        {
            CallSuccessful = CallSuccessful,
            ResponseId = ResponseId,
            Data = Data is T dataTemp ? dataTemp : default,
            Session = Session == null ? null : new ApiSession(Session),
            Messages = Messages?.Select(m => new ApiMessage(m))?.ToList(),
        };
    }

    public class ApiSession
    {
        public ApiSession() { }
        /// <summary>
        /// other must not be null, since its Token is read directly.
        /// </summary>
        public ApiSession(ApiSession other)
        {
            Token = other.Token;
        }

        public string Token { get; set; }
    }

    public class ApiMessage
    {
        public ApiMessage() { }
        public ApiMessage(ApiMessage other)
        {
            Severity = other.Severity;
            Message = other.Message;
            Code = other.Code;
        }

        public ApiMessageSeverity Severity { get; set; }
        public string Message { get; set; }
        public string Code { get; set; }
    }
}
