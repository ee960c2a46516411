using System.Collections.Generic;
using System.Net;

namespace Studio.Common.Client {
    /// <summary>
    /// The answer to one call. A failed call still comes back as a response: Data stays default
    /// and ErrorText holds the server's text (status 0 when no answer came) until
    /// EnsureSuccessStatusCode turns it into an APIException.
    /// </summary>
    public class APIResponse<T> {
        public HttpStatusCode StatusCode { get; }
        public IReadOnlyDictionary<string, string> Headers { get; }
        public string RawContent { get; }
        public T Data { get; }
        public string ErrorText { get; }

        public APIResponse(HttpStatusCode statusCode, IReadOnlyDictionary<string, string> headers, string rawContent, T data, string errorText) {
            StatusCode = statusCode;
            Headers = headers;
            RawContent = rawContent;
            Data = data;
            ErrorText = errorText;
        }

        public void EnsureSuccessStatusCode() {
            if ((int)StatusCode < 200 || (int)StatusCode > 299) {
                throw new APIException((int)StatusCode, $"Request failed with status {(int)StatusCode}: {ErrorText}", RawContent);
            }
        }
    }
}
