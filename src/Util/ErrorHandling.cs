using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Ralvivia.PEXIP.Api.Util
{
    public static class ErrorHandling
    {
        /// <summary>
        /// The exception for the caller to throw: the status, with a body holding the error code and the message.
        /// </summary>
        public static HttpResponseException ExitAndShowError(HttpRequestMessage request, HttpStatusCode status, string errorCode, string message)
        {
            var error = new HttpError(message) { { "ErrorCode", errorCode } };
            return new HttpResponseException(request.CreateErrorResponse(status, error));
        }
    }
}
