using System;

namespace Studio.Common.Client {
    public class APIException : Exception {
        /// <summary>
        /// The HTTP status of the failed call, or 0 when no answer came.
        /// </summary>
        public int ErrorCode { get; }
        public string ErrorContent { get; }

        public APIException(int errorCode, string message, string errorContent = null) : base(message) {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }
    }
}
