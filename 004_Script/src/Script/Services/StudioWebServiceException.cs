using System;
using System.Net;

namespace Script.Services
{
    /// <summary>
    /// A call to one of the studio's web services that failed with the given status.
    /// </summary>
    public class StudioWebServiceException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public string ErrorText { get; }

        /// <summary>
        /// Without a status the service answered but lacked what was asked.
        /// </summary>
        public StudioWebServiceException(string message, HttpStatusCode statusCode = 0, string errorText = null)
            : base(errorText == null ? message : $"{message} ({(int)statusCode}): {errorText}")
        {
            StatusCode = statusCode;
            ErrorText = errorText;
        }
    }
}
